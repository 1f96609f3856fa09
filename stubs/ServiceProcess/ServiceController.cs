// Stand-in for Windows service control (System.ServiceProcess), which Mono does not implement on
// Linux. Each service is a registry key SYSTEM\CurrentControlSet\Services\<name> under
// HKEY_LOCAL_MACHINE: its DisplayName value names it and its Status value holds the state that
// Start, Stop and Continue set. Every machine name is served from this machine's registry.
using System;
using Microsoft.Win32;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7
	}

	public class ServiceController : IDisposable
	{
		private ServiceControllerStatus mStatus;

		public string ServiceName { get; private set; }
		public string MachineName { get; private set; }

		public ServiceController(string name) : this(name, ".")
		{
		}

		public ServiceController(string name, string machineName)
		{
			ServiceName = name;
			MachineName = machineName;
		}

		private RegistryKey OpenKey(bool writable)
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName, writable);
			if(key == null || key.GetValue("DisplayName") == null)
				throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '" + MachineName + "'.");
			return key;
		}

		public string DisplayName
		{
			get
			{
				using(RegistryKey key = OpenKey(false))
					return key.GetValue("DisplayName").ToString();
			}
		}

		public ServiceControllerStatus Status
		{
			get
			{
				if(mStatus == 0)
					Refresh();
				return mStatus;
			}
		}

		public void Refresh()
		{
			using(RegistryKey key = OpenKey(false))
				mStatus = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), key.GetValue("Status", "Stopped").ToString());
		}

		public void Start()
		{
			SetStatus(ServiceControllerStatus.Running);
		}

		public void Stop()
		{
			SetStatus(ServiceControllerStatus.Stopped);
		}

		public void Continue()
		{
			SetStatus(ServiceControllerStatus.Running);
		}

		public void WaitForStatus(ServiceControllerStatus status)
		{
			Refresh();
			while(mStatus != status)
			{
				System.Threading.Thread.Sleep(250);
				Refresh();
			}
		}

		private void SetStatus(ServiceControllerStatus status)
		{
			using(RegistryKey key = OpenKey(true))
				key.SetValue("Status", status.ToString());
		}

		public void Dispose()
		{
		}
	}
}
