using System;
using System.Collections;
using System.IO;
using System.Diagnostics;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to creates a zip file from the files is a directory.
	/// Example on how the task cant be used in an xml file.
	/// The task will create a zip archive./ The output file will be c:\temp\test.zip. All the files from the directory will be added to the zip archive
	/// <taks>
	///  <Zip	filename="C:\install_base\releases\tmp\deploy.zip" sourcedirectory="C:\install_base\releases\tmp\deploy" files="*.*" />
	///  <!-Get zip.exe from http://gnuwin32.sourceforge.net/ -->
    ///  The other option is to specify placement of 7za.exe per:
    ///  &lt;Zip logicalfile=”%temp%\unzip_ps.zip” srcdirectory=”%scripts.path%” files=”%sqlunziptool.name%” /&gt;
    ///      sqlunziptool.name is equal to: 7za.exe.  The placement of 7za.exe file is currently based on---&gt;AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
	/// <tasks>
	/// </summary>
	public class Zip : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			string fullFileName = PropertyHelper.GetParameterValue(parameters,"filename",true);
			string srcDir = PropertyHelper.GetParameterValue(parameters,"sourcedirectory",true);
			string files =  PropertyHelper.GetParameterValue(parameters, "files", true);
			// With no application.dir, Path.Combine below gives just "7za.exe", resolved from the
			// working directory.
			string appDir = PropertyHelper.GetParameterValue(parameters, "application.dir", "");
			
            string sAppPath = System.IO.Path.GetDirectoryName(fullFileName);
			string sFileName = System.IO.Path.GetFileName(fullFileName);

			// Files is a comma separated list; empty entries are skipped later.
			string[] sFiles = files.Split(',');
			string sMSg = string.Empty;

			// The old archive is deleted first because 'a' would add to an existing zip instead of
			// replacing it.
			if (File.Exists(fullFileName))
				FileSystemHelper.DeleteFile(fullFileName);
			// The only check for success is that the output file exists afterward.
			if(!SevenZipCompress("", sAppPath, sFileName, srcDir, sFiles, ref sMSg, appDir))
			{
				throw new ApplicationException("Could not create file " + fullFileName);                
			}
            
		}

		/// <summary>
		/// SevenZipCompress
		/// </summary>
		/// <param name="zipOpt"></param>
		/// <param name="zipDir"></param>
		/// <param name="zipName"></param>
		/// <param name="SrcDir"></param>
		/// <param name="Files"></param>
		/// <param name="aErrMsg"></param>
		/// <param name="appDir"></param>
		/// <returns></returns>
		public bool SevenZipCompress(string zipOpt, string zipDir, string zipName, string SrcDir, string[] Files, ref string aErrMsg, string appDir)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
            
			try
			{
				sb.Append("a ");
				string str = Path.Combine(zipDir,zipName);
				string outFile = str; 
				// Quoting is added only when the path contains a space and that space is not the
				// first character.
				if (str.IndexOf(" ") > 0)
				{
					str = "\"" + str + "\"";
				}
				sb.Append(str); 
				// zipOpt is appended straight after the archive name with no space in front, so it
				// must start with its own separator.
				if (zipOpt != "")
				{
					sb.Append(zipOpt);
					sb.Append(" ");
				}
				// -tzip sets the zip format, -r recurses into folders, and -aoa overwrites without
				// asking.
				sb.Append(" -tzip -r -aoa ");
				for (int i = 0 ; i < Files.Length; i++)
				{
					// Skips empty entries, such as the one a trailing comma in the list produces.
					if (Files[i] != "")
					{
						str = Path.Combine(SrcDir , Files[i]);
						if (str.IndexOf(" ") >0)
						{
							str = "\"" + str + "\"";
						}
						sb.Append(" ");
						sb.Append(str); 
					}
				}

				Process MyProcess = new Process();
				// The executable path is used without checking that it exists, unlike in UnZip.
				MyProcess.StartInfo.FileName = Path.Combine(appDir, "7za.exe");
				MyProcess.StartInfo.UseShellExecute = false; 
				MyProcess.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
				MyProcess.StartInfo.Arguments = sb.ToString(); 
				MyProcess.StartInfo.CreateNoWindow = true;
                DefaultLogger.WriteDebug(MyProcess.StartInfo.FileName + " " + MyProcess.StartInfo.Arguments);

				MyProcess.Start(); 
				// Must wait, otherwise we will not terminate the application correctly
				MyProcess.WaitForExit();
				MyProcess.Dispose();
				MyProcess = null;

                // The exit code is ignored; a partial archive that exists still counts as success.
                if (File.Exists(outFile))
                    return true;
                return false;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				sb = null;
			}
		}
	}
}
