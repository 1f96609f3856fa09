/*
 * Runs the registry, services, shortcuts and shellfolders task files through AlbaRun.Run and
 * checks what they did. Registry values are read back through Microsoft.Win32, service states are
 * checked in the log, shortcut files are checked on disk, and shell folder values are compared
 * with Environment lookups.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace alba.Tests
{
	/// <summary>
	/// Registry, service, shortcut and shell-folder jobs, on Mono's registry and the service stand-in.
	/// </summary>
	public class WindowsTaskTests
	{
		[Fact]
		public void RegistryTasksSetRemoveAndFallBack()
		{
			string log = AlbaRun.Run("registry.xml", "restart", "on");
			using(RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AlbaTests"))
			{
				Assert.Equal("hello", key.GetValue("Greeting"));
				Assert.Null(key.GetValue("Temp"));
			}
			using(RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\localhost"))
				Assert.Equal(2, key.GetValue("http"));
			string winlogon = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
			Assert.Equal(1, Registry.LocalMachine.OpenSubKey(winlogon).GetValue("AutoRestartShell"));
			// Mono has no RegistryKey.OpenRemoteBaseKey, so the read falls back to default.value.
			Assert.Contains("[reg.show] read=fallback", log);

			// A second run with restart off must set AutoRestartShell back to 0, so the same task
			// file both sets and clears it.
			AlbaRun.Run("registry.xml", "restart", "off");
			Assert.Equal(0, Registry.LocalMachine.OpenSubKey(winlogon).GetValue("AutoRestartShell"));
		}

		[Fact]
		public void ServiceTasksFindStartAndStopAService()
		{
			string log = AlbaRun.Run("services.xml");
			Assert.Contains("Service AlbaTestService on server .:Running", log);
			Assert.Contains("Service AlbaTestService on server .:Stopped", log);
			Assert.Contains("installed=true missing=false", log);
			Assert.Contains("[svc] [FINISHED] [OK]", log);
		}

		[Fact]
		public void ShortcutTasksCreateReadUpdateCopyAndDelete()
		{
			string work = AlbaRun.Dir();
			// A fresh name keeps the Programs and desktop paths apart from other runs. The folder
			// is made in the current directory and must still exist after the tasks finish.
			string sub = "alba-" + Guid.NewGuid().ToString("N");
			string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			Directory.CreateDirectory(sub);
			// A link to a file on a share, as Windows writes it.
			File.Copy(AlbaRun.TaskFile("share.lnk"), Path.Combine(work, "share.lnk"));
			string log = AlbaRun.Run("shortcuts.xml", "work", work, "sub", sub, "desktop", desktop);
			Assert.Contains("[links.read.calls] target=" + work + "/app.sh arguments=--slow share=\\\\server\\share\\dir\\app.exe", log);
			Assert.Contains("[links.show] args=--slow", log);
			Assert.Contains("[links] [FINISHED] [OK]", log);
			Assert.True(File.Exists(Path.Combine(work, sub + ".lnk")));
			byte[] link = File.ReadAllBytes(Path.Combine(work, "App.lnk"));
			// Only the first 20 bytes of App.lnk are compared, through an ArraySegment, so the
			// rest of the link can vary.
			Assert.Equal(new byte[] { 0x4C, 0, 0, 0, 0x01, 0x14, 0x02, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 }, new ArraySegment<byte>(link, 0, 20));
			// The desktop folder, its shortcut and the second folder must all be gone, so the task
			// file removes what it makes on the desktop.
			Assert.False(Directory.Exists(Path.Combine(desktop, sub)));
			Assert.False(File.Exists(Path.Combine(desktop, sub + ".lnk")));
			Assert.False(Directory.Exists(Path.Combine(desktop, sub + "2")));
			// DeleteDesktopProgramFolder deletes the Programs folder that CreateDesktopShortcut made.
			string programs = Framework.Utilities.helper.ConvertToPath("Programs\\" + sub);
			Assert.Contains("Create directory " + programs, log);
			Assert.False(Directory.Exists(programs));
			// The tasks leave the current-folder directory in place, so the test removes it here.
			Assert.True(Directory.Exists(sub));
			Directory.Delete(sub);
		}

		[Fact]
		public void WindowsPropertyKeysResolve()
		{
			string log = AlbaRun.Run("shellfolders.xml");
			string runtime = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
			string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			string appdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			// The log joins values with bars, so each value is matched between separators.
			Assert.Contains("|" + runtime + "|" + desktop + "|" + appdata + "|", log);
			// The expected values are the OS major version, two fixed account names and the
			// current user name.
			Assert.Contains("|" + Environment.OSVersion.Version.Major + "|NT AUTHORITY\\SYSTEM|Everyone|" + Environment.UserName + "|", log);
			Assert.Contains("Internet Explorer/iexplore.exe|", log);
		}
	}
}
