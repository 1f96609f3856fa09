using System;
using System.Collections;
using System.IO;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to determine if the given directory exists.
	/// 
	/// <tasks>
	///   <DirectoryExists directory="c:\temp\test" output.value="global property name" /> 
	///   This task will not fail if c:\temp\test does not exists.
	///   It will set property 'global property name' to false if not exist and to true if it does.
	/// 
	///   <DirectoryExists directory="c:\temp" />
	///   This task will fail if c:\temp does not exists.
	/// <tasks>
	/// </summary>
	public class DirectoryExists : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			string directory = PropertyHelper.GetParameterValue(parameters, "directory");
			string outputValue = PropertyHelper.GetParameterValue(parameters, "output.value", "");
			if (!Directory.Exists(directory))
			{
				// With no output property the task throws; with one, it only records the result
				// and never fails.
				if (outputValue.Length == 0)
					throw new ApplicationException("Directory " + directory + " does not exist.");
				else
					GlobalProperties.AddProperty(outputValue, "false");
			}
			else
			{
				// When no output property is given, an existing folder leaves no result anywhere.
				if (outputValue.Length > 0)
					GlobalProperties.AddProperty(outputValue, "true");
			}
		}

	}
	
}
