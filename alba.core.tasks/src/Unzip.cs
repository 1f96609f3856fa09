using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to unpack a zip file into a directory.
	/// 
	/// Example on how the task cant be used in an xml file.
	/// The task will unpack the file c:\temp\test.zip into the directory c:\temp\source with password encrytion 'xyzzy'
	/// <tasks>
	///   <UnZip	filename="C:\temp\test.zip" outputdirectory="c:\temp\source" overwrite="false" zip.password="xyzzy"/>
	/// 
	///   For zipping a file, get zip.exe from  http://gnuwin32.sourceforge.net/
	/// 
	/// </tasks>
	/// </summary>
	public class UnZip : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			// Overwriting is the default; only the exact string "false" turns it off.
			bool overwrite = true;
			string filename = PropertyHelper.GetParameterValue(parameters, "filename", true);
			string outputDir = PropertyHelper.GetParameterValue(parameters, "outputdirectory", true);
			string overwriteText = PropertyHelper.GetParameterValue(parameters, "overwrite", "true");
			// The password defaults to an empty string when the archive is not encrypted.
			string zipPassword = PropertyHelper.GetParameterValue(parameters, "zip.password", "");
			if (overwriteText == "false")
			{
				overwrite = false;
			}
			// Checking first gives a clear message instead of whatever GZipUtil would throw.
			if (!File.Exists(filename))
			{
				throw new ApplicationException("The file " + filename + " does not exist!");
			}
			GZipUtil.UnZip(filename, outputDir, overwrite, zipPassword);
		}

		/// <summary>
		/// 
		/// Unzip file using 7-zip (using 7za.exe).
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="outputdir"></param>
		/// <param name="overwrite"></param>
		/// <param name="appDir"></param>
		/// <param name="Password"></param>
		private void SevenZipUnzip(string filename, string outputdir, bool overwrite, string appDir, string Password )
		{
			try
			{
				string Arguments;
				string extractmethod = string.Empty;

				// Without overwrite, -aos tells 7-Zip to skip files that already exist; -y answers
				// yes to any prompt so the process does not wait for input.
				if(overwrite)
					extractmethod = "";
				else
					extractmethod = " -aos";


				// Both paths are quoted so that spaces survive. The Password parameter is not
				// passed on to 7-Zip.
				Arguments = "x" + extractmethod  + " -y "+ "-o\"" + outputdir + "\" \"" + filename + "\"";
                
				Process MyProcess = new Process();
               
				string execStr = "7za.exe";
				// Without appDir, 7za.exe is looked up relative to the working directory set
				// below.
				if(!String.IsNullOrEmpty(appDir))
					execStr = Path.Combine(appDir, execStr);

				MyProcess.StartInfo.FileName = execStr; 
				MyProcess.StartInfo.UseShellExecute = false; 
				MyProcess.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
				MyProcess.StartInfo.Arguments = Arguments.ToString(); 
				MyProcess.StartInfo.CreateNoWindow = true; 
                DefaultLogger.WriteDebug(MyProcess.StartInfo.FileName + " " + MyProcess.StartInfo.Arguments);
			
				// The existence check resolves a relative name against the process current
				// directory, which can differ from the WorkingDirectory set above.
				if (!File.Exists(MyProcess.StartInfo.FileName))
					throw new ApplicationException("Can not find "+ MyProcess.StartInfo.FileName);
				MyProcess.Start(); 
				// Must wait, otherwise we will not terminate the application correctly
				MyProcess.WaitForExit(); 
				MyProcess = null;
			}
			catch(Exception ex)
			{
                DefaultLogger.WriteError(ex.Message);
				throw;				
			}
		}
	}
}
