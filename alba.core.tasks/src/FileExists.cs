using System;
using System.Collections;
using System.IO;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to determine if the given file exists.
	/// 
	/// <tasks>
	///   <FileExists file.fullpath="c:\temp\site.xml" />
	///   This task will fail if c:\temp\site.xml does not exists.
	/// <tasks>
	/// </summary>
	public class FileExists : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			// Read through the helper without a default, so a missing file.fullpath parameter is
			// handled there rather than here.
			string filename = PropertyHelper.GetParameterValue(parameters, "file.fullpath");
			
			// Only a file counts; a folder at this path does not pass the check.
			if (!File.Exists(filename))
				throw new ApplicationException("The file " + filename + " does not exist.");
		}

	}
	
}
