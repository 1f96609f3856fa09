using System.Collections;
using System.ServiceProcess;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	///	This task is used to get the status for a windows service
	/// The example below will get current status for windows service MyService on server myserver
	/// 
	/// <tasks.xml>
	///	<WindowsServiceStatus service.name="MyService" server.name="myserver" />
	/// </tasks.xml>
	/// </summary>
	public class WindowsServiceStatus : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			string serverName = parameters["server.name"].ToString();
			string serviceName = parameters["service.name"].ToString();
			// server.name is required here; unlike WindowsServiceCommand, there is no fallback to
			// the local machine.
			using (ServiceController service = new ServiceController(serviceName, serverName))
			{
				// Reading Status queries the service control manager and throws if the service or
				// server cannot be found.
				DefaultLogger.WriteInformation("Service " + serviceName + " on server " + serverName + ":" + service.Status.ToString());
			}
		}
	}
}
