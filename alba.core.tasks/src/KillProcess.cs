using System;
using System.Collections;
using System.Diagnostics;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to terminate a process by the name.
	/// 
	/// Example on how the task cant be used in an xml file.
	/// The task will terminate all application with the name lpservice.exe
	/// For instance if lpservice.exe is not existing in directory c:\Apps\MyApp the task will 
	/// exit without doing anything. This property is used when sst -temp -dir is executed.
	/// <tasks>
	///   <KillProcess process="lpservice.exe" process.subfolder.of="c:\Apps\MyApp" />
	/// <tasks>
	/// </summary>
	public class KillProcess : ITask
	{
		/// <summary>
		/// This application will not kill the current process.
		/// Override this one by specifying accept.kill.me true in task call
		/// </summary>
		/// <param name="properties"></param>
		/// <param name="parameters"></param>
		public void Start(Hashtable properties, Hashtable parameters)
		{
			bool terminateApp = true;
			string applicationName = parameters["process"].ToString();
			string terminateSubDir = PropertyHelper.GetParameterValue(parameters, "process.subfolder.of", "");
			bool acceptKillMe = false;
			// Only this parameter is compared without regard to case.
			if ((parameters["accept.kill.me"] != null) && (parameters["accept.kill.me"].ToString().ToUpper() == "TRUE"))
				acceptKillMe = true;
			// GetProcessesByName takes the name without ".exe", so "lpservice.exe" as in the
			// example is looked up as "lpservice".
			if (applicationName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
				applicationName = applicationName.Substring(0, applicationName.Length - 4);
			Process [] processesByName= Process.GetProcessesByName(applicationName);
			if (processesByName.Length ==0)
			{
                DefaultLogger.WriteDebug("No process with name " + applicationName + " is currently running.");
			}

			// Without this check, asking to kill this tool's own process name would end the
			// deployment itself.
			int currentProcessPid = System.Diagnostics.Process.GetCurrentProcess().Id;

            foreach (Process p in processesByName)
			{
				bool terminated = false;

				if (acceptKillMe || (currentProcessPid != p.Id ))
				{
					if (terminateSubDir != string.Empty)
					{
						// A process whose module cannot be read, such as a service's or another
						// user's, is checked by its name alone, which holds no folder.
						string fileName;
						try
						{
							fileName = p.MainModule.FileName;
						}
						catch (Exception)
						{
							fileName = p.ProcessName;
						}
						// This is a substring match on the full path, case insensitive, so
						// "c:\Apps\My" also matches "c:\Apps\MyApp2".
						if(fileName.ToUpper().IndexOf(terminateSubDir.ToUpper()) >-1)
						{
							DefaultLogger.WriteDebug("Process " + fileName + " running!");
							terminateApp = true;
						}
						else
						{
							DefaultLogger.WriteDebug("Process " + fileName + " found. Not terminated!");
							terminateApp=false;
						}
					}
					else
					{
						terminateApp = true;
					}
					if (terminateApp)
					{
						try
						{
							// A failed Kill is only logged; the loop below tries again.
							p.Kill();
						}
						catch(Exception e)
						{
							DefaultLogger.WriteError(e.Message);
						}
						// Keeps killing until GetProcessById throws ArgumentException. A process
						// that still runs after ten checks, a second apart, fails the task.
						int checks = 0;
						while (!terminated)
						{
							if (++checks > 10)
							{
								throw new ApplicationException("Process " + applicationName + " could not be terminated!");
							}
							try
							{
								DefaultLogger.WriteDebug("Checking if " + applicationName + " still running!");
								// Once the process has exited, its id may be reused by another
								// process, which would then be killed.
								Process processID = Process.GetProcessById(p.Id);
								DefaultLogger.WriteDebug("Process " + applicationName + " still running!");
								p.Kill();
							}
							catch (ArgumentException)
							{
								DefaultLogger.WriteInformation("Process " + applicationName + " successfully terminated!");
								terminated = true;
							}
							catch (Exception e)
							{
								DefaultLogger.WriteInformation(e.Message);
							}
							// wait and check if application still is running

							System.Threading.Thread.Sleep(1000);
						}
					}
				}
			}
		}
	}
}
