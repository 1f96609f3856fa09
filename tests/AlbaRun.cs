using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using alba.core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace alba.Tests
{
	/// <summary>
	/// Runs a task file from tests/tasks through AlbaRunner, as the program does, and returns the
	/// log it wrote.
	/// </summary>
	static class AlbaRun
	{
		/// <summary>
		/// The stand-in scripts for the Windows programs that tasks start.
		/// </summary>
		public static readonly string StubBin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/bin"));

		public static string Dir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "alba-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string TaskFile(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tasks", name);
		}

		/// <summary>
		/// Starts alba.exe on Mono, as a user would, in the test's output folder, and returns what it
		/// printed. Mono reads backslashes in the arguments as escapes, and alba reads a value that
		/// starts with "/" as a switch, so paths in the arguments are relative.
		/// </summary>
		public static string Program(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "alba.exe " + arguments);
			start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			using(Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		/// <summary>
		/// Parameters are "key", "value" pairs; "work" is always set to a new folder, and "loglevel"
		/// sets the run's log level (3, information, when not given).
		/// </summary>
		public static string Run(string taskFile, params string[] parameters)
		{
			Hashtable table = new Hashtable();
			for(int i = 0; i < parameters.Length; i += 2)
				table[parameters[i]] = parameters[i + 1];
			if(!table.ContainsKey("work"))
				table["work"] = Dir();
			AlbaZipLib.ZipFile = null;
			return Start(null, null, TaskFile(taskFile), table);
		}

		/// <summary>
		/// Runs the task file, from the archive zip when one is given, on a thread of its own,
		/// since the runner names the thread it runs on.
		/// </summary>
		public static string Start(string zip, string password, string taskFile, Hashtable table)
		{
			string log = Path.Combine(table["work"].ToString(), "run.log");
			int loglevel = table.ContainsKey("loglevel") ? int.Parse(table["loglevel"].ToString()) : 3;
			Thread runner = new Thread(() => new AlbaRunner().Start(zip, password, taskFile, log, false, false, loglevel, false, table, false));
			runner.Start();
			runner.Join();
			return File.ReadAllText(log);
		}
	}
}
