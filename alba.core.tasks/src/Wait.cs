using System;
using System.Collections;
using System.Threading;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task can be used to wait in milliseconds
	/// 
	/// Example on how the task cant be used in an xml file.
	/// This tasks will wait for 5 seconds until the next task is run.
	/// <tasks>
	///   <Wait time="5000" />
	/// <tasks>
	/// </summary>
	public class Wait : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			string timeValue = parameters["time"].ToString();
			// Milliseconds; a negative value other than -1 throws, and -1 sleeps forever.
			int time = Int32.Parse(timeValue);
			Thread.Sleep(time);
		}
	}
}
