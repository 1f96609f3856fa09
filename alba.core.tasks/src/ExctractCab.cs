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
	/// This task is used to extract file from a cab file.
	/// This cab task need the old cab arc application to function
	/// http://support.microsoft.com/default.aspx?scid=kb;EN-US;Q310676
	/// 
	/// <tasks>
	///   <ExctractCab	filename="c:\Install\AdobeReader_de_DE-7.0.9.exe" outputpath="c:\Install\Acrobat_Reader" />
	/// <tasks>
	/// 
	/// </summary>
	public class ExctractCab : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{			
			string filename = parameters["filename"].ToString();
			string outputDir = parameters["outputpath"].ToString();
			CabExtractFiles(filename, outputDir);
		}
		/// <summary>
		/// 
		/// This code will extract all files from the cab file to the output path
		/// </summary>
		/// <param name="cabfile"></param>
		/// <param name="OutputPath"></param>
		/// <returns></returns>
		private bool CabExtractFiles(string cabfile, string OutputPath)
		{
			string workingDirectory =  System.IO.Path.GetDirectoryName(cabfile);
			// Paths are quoted, so a cab file or output path with spaces stays one argument. The
			// output path ends in one backslash, doubled before the closing quote so that it does
			// not escape it.
			string arg = " X \"" + cabfile + "\" *.* \"" + OutputPath.TrimEnd('\\') + "\\\\\"" ;
            
			// Checked after the arguments are built but before the output folder is created, so a
			// missing file leaves nothing behind.
			if (!File.Exists(cabfile))
			{
				throw new ApplicationException("The file " + cabfile + " does not exist!");
			}
			
			FileSystemHelper.CreateDirectory(OutputPath);
			Process MyProcess = new Process();
			// when this code is uses cabarc.exe need to be in current path
			MyProcess.StartInfo.FileName = "cabarc.exe"; 
			MyProcess.StartInfo.UseShellExecute = false; 
			MyProcess.StartInfo.WorkingDirectory = workingDirectory;
			MyProcess.StartInfo.Arguments = arg; 
			MyProcess.StartInfo.CreateNoWindow = true; 
			MyProcess.Start(); 
			// Must wait, otherwise we will not terminate the application correctly
			MyProcess.WaitForExit(); 
			int exitCode = MyProcess.ExitCode;
			MyProcess.Dispose();
			MyProcess = null; 
			// A failed extraction fails the task.
			if (exitCode != 0)
			{
				throw new ApplicationException("cabarc.exe failed with exit code " + exitCode + " on " + cabfile);
			}
			return true;
		}
	}
}
