using System.Collections;
using System.Diagnostics;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to wait until a process had been terminated. 
	/// 
	/// Example on how the task cant be used in an xml file.
	/// This task will wait until the process lpservice.exe has been terminated
	/// <tasks>
	///   <WaitForProcessToTerminate process="lpservice.exe" />
	/// <tasks>
	/// </summary>
	public class WaitForProcessToTerminate : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			bool waitingForTerminate = true;
			string applicationName = parameters["process"].ToString();
			// GetProcessesByName takes the name without ".exe", so "lpservice.exe" as in the
			// example is looked up as "lpservice".
			if (applicationName.EndsWith(".exe", System.StringComparison.OrdinalIgnoreCase))
				applicationName = applicationName.Substring(0, applicationName.Length - 4);

			while (waitingForTerminate)
			{
				Process [] processesByName= Process.GetProcessesByName(applicationName);
				if (processesByName.Length >0)
				{
					// There is no timeout; a process that never exits blocks the task forever.
					System.Threading.Thread.Sleep(500);
				}
				else
				{
					waitingForTerminate = false;
				}
			}
		
		}

	}
}
