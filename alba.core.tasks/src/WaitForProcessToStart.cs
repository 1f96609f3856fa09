using System;
using System.Collections;
using System.Diagnostics;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to wait until a process had been started. 
	/// Give the tasks the process name as argument and optionaly a time out
    /// in milliseconds. Example: <timeout>5000</timeout> If the process 
    /// has still been not started after 5 seconds this is treated 
    /// as if we succeeded to start the process.
	/// 
	/// Example1:
	/// This task will wait until the process lpservice.exe has been started
	/// <tasks>
	///   <WaitForProcessToStart process="lpservice.exe" />
	/// </tasks>
	/// 
    /// Example2:
    /// This task will wait until the process lpservice.exe has been started
    /// But timeout value is specified and this is set to 7 seconds meaning that
    /// we break out of the wait even if lpservice.exe has not been started after 7 seconds.
    /// <tasks>
    ///   <WaitForProcessToStart process="lpservice.exe">
    ///   <timeout>7000</timeout>
    /// </tasks>
    /// Note: <timeout>7000</timeout> -> 7000 is in milliseconds which is the same as 7 seconds.
	/// <tasks>
	/// </summary>
	public class WaitForProcessToStart : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			bool processStarted = false;
			string applicationName = parameters["process"].ToString();
            // An empty timeout means no limit, so the loop can wait forever.
            string timeout = PropertyHelper.GetParameterValue(parameters, "timeout", false);
            int timeoutMilliSeconds = 0;
            if (timeout.Length > 0)
                timeoutMilliSeconds = int.Parse(timeout);
            DateTime startTime = DateTime.Now;
			// GetProcessesByName takes the name without ".exe", so "lpservice.exe" as in the
			// example is looked up as "lpservice".
			if (applicationName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
				applicationName = applicationName.Substring(0, applicationName.Length - 4);

			while (!processStarted)
			{
                // A timeout of "0" ends the wait at once without ever checking for the process.
                if (timeout.Length > 0 && (DateTime.Now - startTime).TotalMilliseconds >= timeoutMilliSeconds)
                {
                    // Timeout reached, treated as if the process was started
                    break;
                }

				Process [] processesByName= Process.GetProcessesByName(applicationName);
				if (processesByName.Length ==0)
				{
					System.Threading.Thread.Sleep(500);
				}
				else
				{
					processStarted = true;
				}
			}
		
		}
	}
}
