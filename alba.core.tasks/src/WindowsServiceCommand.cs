using System;
using System.Collections;
using System.ServiceProcess;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to control windows services.
	/// Valid commands is 'start','stop' and 'restart'.
	/// 
	/// Example on how to start the 'MyService' service on server 'myserver':
	/// <tasks.xml>
	///   <WindowsServiceCommand	service.name="MyService" server.name="myserver" command="start" />
	/// </tasks.xml>
	/// 
	/// </summary>
	public class WindowsServiceCommand : ITask
	{
		/// <summary>
		/// Starts a service
		/// </summary>
		/// <param name="sc"></param>
		/// <param name="throwOnException"></param>
		private void StartService(ServiceController sc, bool throwOnException)
		{
			try
			{
				// Starting a service that is already running throws, so the call is skipped in
				// that case.
				if (!sc.Status.Equals(ServiceControllerStatus.Running))
				{

					sc.Start();
					// Refresh is needed because Status is cached; without it the loop would never
					// see the change. A service that fails while starting and falls back to Stopped
					// fails the task.
					while (sc.Status != ServiceControllerStatus.Running)
					{
						System.Threading.Thread.CurrentThread.Join(1000);
						sc.Refresh();
						if (sc.Status == ServiceControllerStatus.Stopped)
						{
							throw new ApplicationException(sc.ServiceName + " stopped while starting.");
						}
					} 
				}
				else
				{
					DefaultLogger.WriteInformation(sc.ServiceName + " is already running." );
				}
			}
			catch (Exception e)
			{
				if (throwOnException == true)
					throw e;
			}
		}

		/// <summary>
		/// Stop a service
		/// </summary>
		/// <param name="sc"></param>
		/// <param name="throwOnException"></param>
		private void StopService(ServiceController sc, bool throwOnException)
		{
			try
			{
				// StopPending is treated as already stopped, so this returns without waiting for
				// the stop to finish.
				if (sc.Status.Equals(ServiceControllerStatus.Stopped)||
					sc.Status.Equals(ServiceControllerStatus.StopPending))
				{
					DefaultLogger.WriteInformation(sc.ServiceName + " is already stopped.");
				}
				else
				{
					sc.Stop();
					// Same unbounded wait as in StartService; a service that hangs while stopping
					// blocks forever.
					while (sc.Status != ServiceControllerStatus.Stopped)
					{
						System.Threading.Thread.CurrentThread.Join(1000);
						sc.Refresh();
					} 
				}
			}
			catch (Exception e)
			{
				if (throwOnException == true)
					throw e;
			}
		}

		/// <summary>
		/// Restart a service
		/// </summary>
		/// <param name="sc"></param>
		/// <param name="throwOnException"></param>
		private void RestartService(ServiceController sc, bool throwOnException)
		{
			// Stop and start errors both follow throwException, so a service that could not be
			// stopped is not reported as restarted.
			StopService(sc, throwOnException);
			StartService(sc, throwOnException);

		}

		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			bool throwOnException = true;
			string serverName = PropertyHelper.GetParameterValue(parameters, "server.name", "");
			string serviceName = parameters["service.name"].ToString();
			string command = parameters["command"].ToString();
			// Errors are rethrown by default; only the exact string "false" makes start and stop
			// failures silent.
			string throwException = PropertyHelper.GetParameterValue(parameters, "throwException", "true");
			if (throwException == "false")
			{
				throwOnException = false;
			}
			ServiceController sc=null;
			// With no server name the service is looked up on the local machine.
			if (serverName == "")
			{
				sc = new ServiceController(serviceName);
			}
			else
			{
				sc = new ServiceController(serviceName, serverName);
			}

			// An unknown command matches no case and the task does nothing, without any error. The
			// controller is disposed when the command is done.
			using (sc)
			switch (command)
			{
				case "start":
					StartService(sc, throwOnException);
					break;
				case "stop":
					StopService(sc, throwOnException);
					break;
				case "restart":
					RestartService(sc, throwOnException);
					break;
			}
		}
	}
}
