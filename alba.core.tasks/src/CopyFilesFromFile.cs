/*
 * Reads a text file that lists one file name per line and copies each listed file that exists from
 * source.dir into target.dir under the same name. Each name can have an extension added first. The
 * target directory is created before any copy. A missing source file is logged as a warning and
 * does not stop the loop. The run ends by logging how many files were copied.
 */
using System;
using System.Collections;

using System.IO;

using Framework.Utilities;
using Framework.Utilities.FileSystem;
using Framework.Utilities.Logging;
using alba.core;

namespace alba.core.tasks
{
	public class CopyFilesFromFile : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string nextLine = string.Empty;



			string filename	= PropertyHelper.GetParameterValue(parameters, "filename").ToString();
			string sSource	= PropertyHelper.GetParameterValue(parameters, "source.dir").ToString();
			string sDest	= PropertyHelper.GetParameterValue(parameters, "target.dir").ToString();
			string fileext	= PropertyHelper.GetParameterValue(parameters, "file.extension", "");

			int count = 0;

			// read file
			StreamReader sr = File.OpenText(filename);
			string nextrow = sr.ReadToEnd();
			sr.Close();

			// Carriage returns are dropped so that CRLF and LF files both split on '\n' alone. The
			// trim removes blank lines at the start and end, but blank lines inside the list still
			// give empty entries. An empty file still splits into one empty entry, so the logged
			// row count is 1.
			nextrow = nextrow.Replace("\r", "");
			nextrow = nextrow.Trim();

			// split
			string[] files = nextrow.Split('\n');

			// write rows
			DefaultLogger.WriteInformation(files.Length.ToString() + " rows in file " + filename);


			// create dest dir
			Directory.CreateDirectory(sDest);

			// Each name is trimmed before use. For example, "report " with file.extension "txt"
			// becomes "report.txt", which is looked up in source.dir and copied to the same
			// relative name in target.dir. An empty file.extension means names are used exactly as
			// listed.
			foreach(string file in files)
			{
				// copy the file
				if (fileext.Length > 0)
				{
					nextLine = file.Trim() + "." + fileext;
				}
				else
				{
					nextLine = file.Trim();
				}

				string sSourceFile = Path.Combine(sSource, nextLine);
				string sDestFile	 = Path.Combine(sDest, nextLine);

				if (File.Exists(sSourceFile))
				{
					FileSystemHelper.CopyFile(sSourceFile, sDestFile, true);

					count++;
				}
				else
				{
					DefaultLogger.WriteWarning("File " + sSourceFile + " does not exist.");
				}
			}
			DefaultLogger.WriteInformation(count.ToString() + " files were copied!");
		}
	}
}
