using System;
using System.Collections;
using System.IO;
using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to determine if the given files in the given directory exists.
	/// 
	/// Example on how the task cant be used in an xml file.
	/// The task will check if the files in the list namely site.xml and DotNetInstaller.exe exist in the directory c:\temp\test
	/// The result value is stored in gobal property my_global_property_name
	/// <tasks>
	///   <FileExist	dir="c:\temp\test" files="site.xml,DotNetInstaller.exe" output.value="my_global_property_name" />
	/// <tasks>
	/// </summary>
	public class FileExist : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			// Starts as true and is only ever cleared, so a single missing file makes the whole
			// list report "false".
			bool exists = true;
			bool throwFileMissing = false;
			string dir = parameters["dir"].ToString();
			string filestr = parameters["files"].ToString();
			// Names are split on commas without trimming, so "a.xml, b.exe" looks for " b.exe"
			// with a leading space.
			string[] files = filestr.Split(",".ToCharArray());
			string outputValue = PropertyHelper.GetParameterValue(parameters, "output.value", "");
			string throwException = PropertyHelper.GetParameterValue(parameters, "throw.exception", "false");
			// Only the exact lowercase "true" turns on the exception; any other value just records
			// "false".
			if (throwException == "true")
			{
				throwFileMissing = true;
			}

			if (Directory.Exists(dir))
			{
				foreach (string file in files)
				{
					// Every name is checked even after one is missing, so the loop always runs
					// over the whole list.
					if (!File.Exists(Path.Combine(dir, file)))
					{
						exists = false;
					}
				}
			}
			else
			{
				exists = false;
			}
			if (exists)
			{
				GlobalProperties.AddProperty(outputValue, "true");
			}
			else
			{
                // The property is written before the throw, so it holds "false" even when the task
                // fails.
                GlobalProperties.AddProperty(outputValue, "false");

				if (throwFileMissing)
					throw new ApplicationException("Some or all of the files in the list " + filestr + " in directory " + dir + " is missing!");
			} 
		}
	}
	
}
