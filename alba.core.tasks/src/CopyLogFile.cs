using System.Collections;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to copy the current log file.
	/// </summary>
	public class CopyLogFile : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			string dstFile = parameters["dst"].ToString();
			// The log file is copied while it may still be written to, so the copy only holds what
			// has been flushed so far.
			FileSystemHelper.CopyFile(TaskManager.logfile, dstFile, true, false);

		}
	}
	
}
