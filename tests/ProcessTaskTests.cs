/*
 * Starts copies of /bin/sleep under chosen names and folders, puts work and StubBin first on PATH,
 * runs processes.xml, and then checks which sleepers ended, the copied file and the unlocker's
 * calls. inB is killed in finally, because the run must leave it running.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace alba.Tests
{
	public class ProcessTaskTests
	{
		/// <summary>
		/// Copying sleep gives each process a chosen name and path that the tasks can match.
		/// </summary>
		private static Process StartCopyOfSleep(string path, string seconds)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.Copy("/bin/sleep", path);
			return Process.Start(new ProcessStartInfo(path, seconds) { UseShellExecute = false });
		}

		[Fact]
		public void ProcessTasksWaitKillAndRunCommands()
		{
			string work = AlbaRun.Dir();
			Directory.CreateDirectory(Path.Combine(work, "sp ace"));
			File.WriteAllText(Path.Combine(work, "sp ace", "c 1.txt"), "c");
			// The unlocker.exe script appends its arguments, one call per line, to unlocked.txt in
			// its own folder; chmod makes it runnable, and work goes first on PATH.
			File.WriteAllText(Path.Combine(work, "unlocker.exe"), "#!/bin/sh\necho \"$@\" >> \"$(dirname \"$0\")/unlocked.txt\"\n");
			Process.Start("chmod", "+x " + Path.Combine(work, "unlocker.exe")).WaitForExit();
			Environment.SetEnvironmentVariable("PATH", work + Path.PathSeparator + AlbaRun.StubBin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			Process inA = StartCopyOfSleep(Path.Combine(work, "a", "albasleeper"), "30");
			Process inB = StartCopyOfSleep(Path.Combine(work, "b", "albasleeper"), "30");
			// This sleeper lives only 6 seconds and must have ended by the time the run returns.
			Process shortLived = StartCopyOfSleep(Path.Combine(work, "albashort"), "6");
			try
			{
				string log = AlbaRun.Run("processes.xml", "work", work);
				// Only the sleeper in folder a is expected to be ended; the same-named one in
				// folder b must still run.
				Assert.True(inA.HasExited, log);
				Assert.False(inB.HasExited, log);
				Assert.True(shortLived.HasExited, log);
				Assert.Contains("[proc.show] exit code 3", log);
				Assert.Equal("c", File.ReadAllText(Path.Combine(work, "copied", "c 1.txt")));
				Assert.Equal(new[] { Path.Combine(work, "target.txt"), Path.Combine(work, "no-such-file.txt") },
					File.ReadAllLines(Path.Combine(work, "unlocked.txt")));
				Assert.Contains("[proc] [FINISHED] [OK]", log);
			}
			finally
			{
				inB.Kill();
			}
		}
	}
}
