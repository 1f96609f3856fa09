using System;
using System.IO;
using System.Text.RegularExpressions;
using alba.core;
using Xunit;

namespace alba.Tests
{
	/// <summary>
	/// The runner's own jobs, each through a task file in tests/tasks.
	/// </summary>
	public class EngineTests
	{
		private static int Count(string text, string part)
		{
			return Regex.Matches(text, Regex.Escape(part)).Count;
		}

		[Fact]
		public void CommandLineSwitchesReachTheRun()
		{
			Assert.Contains("{a} - full path to the tasks xml file", AlbaRun.Program(""));
			Assert.Contains("Required parameter /tasks is missing.", AlbaRun.Program("/loglevel DEBUG"));
			Assert.Contains("Required parameter /tasks is missing.", AlbaRun.Program("run.alba"));

			string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cmdline-run");
			if(Directory.Exists(dir))
				Directory.Delete(dir, true);
			string args = "/tasks tasks/cmdline.xml /p greeting=hello;who=there /log cmdline-run/run.log /loglevel DEBUG /overriderun true /haltonexit true";
			Assert.Contains("Press [Enter] key to exit.", AlbaRun.Program(args));
			AlbaRun.Program(args + " /appendlog true");
			string log = File.ReadAllText(Path.Combine(dir, "run.log"));
			Assert.Equal(2, Count(log, "hello there"));
			Assert.Equal(2, Count(log, "off ran"));
			Assert.Contains("DEBUG", log);
			Assert.Contains("cmdline.off,cmdline.greet", File.ReadAllText(Path.Combine(dir, "cmdline.dependencytree.txt")));
		}

		[Fact]
		public void FailedCriticalTaskStopsItsDependentsAndTheRun()
		{
			string log = AlbaRun.Run("dependencies.xml", "missing.critical", "true");
			Assert.Contains("deps.after Never started because it's predecessor failed!", log);
			Assert.Contains("anyway ran", log);
			Assert.DoesNotContain("after ran", log);
			// requiresuccess=false belongs to its own dependency only.
			Assert.DoesNotContain("held ran", log);
			Assert.Contains("[deps] [FINISHED] [NOK]", log);

			Assert.Contains("[deps] [FINISHED] [OK]", AlbaRun.Run("dependencies.xml", "missing.critical", "false"));
		}

		[Fact]
		public void MaxThreadsRunsTasksSideBySide()
		{
			string log = AlbaRun.Run("threads.xml");
			Assert.True(log.IndexOf("[threads.two] [STARTED]") < log.IndexOf("[threads.one] [FINISHED]"), log);
			Assert.True(log.IndexOf("[threads.one] [STARTED]") < log.IndexOf("[threads.two] [FINISHED]"), log);
		}

		[Fact]
		public void ResourcesAndTaskGroupsKeepTasksApart()
		{
			string log = AlbaRun.Run("resources.xml");
			int first = log.IndexOf("[res.first] [STARTED]"), second = log.IndexOf("[res.second] [STARTED]");
			Assert.True(log.IndexOf(first < second ? "[res.first] [FINISHED]" : "[res.second] [FINISHED]") < Math.Max(first, second), log);
			int a = log.IndexOf("[res.inA] [STARTED]"), b = log.IndexOf("[res.inB] [STARTED]");
			Assert.True(log.IndexOf(a < b ? "UNLOCKED for user res.groupA" : "UNLOCKED for user res.groupB") < Math.Max(a, b), log);
			// A group task refused while the other group holds the lock gives its thread back, so
			// the three threads serve the long group task, first and free at once.
			int end = log.IndexOf(a < b ? "[res.inA] [FINISHED]" : "[res.inB] [FINISHED]");
			Assert.True(log.IndexOf("[res.first] [STARTED]") < end && log.IndexOf("[res.free] [STARTED]") < end, log);
			Assert.Contains("[res] [FINISHED] [OK]", log);

			// A group task without a suffix, running beside one suffix, lets no other suffix in.
			log = AlbaRun.Run("groups.xml");
			int siteA = log.IndexOf("[grp.site(a)] [STARTED]"), siteB = log.IndexOf("[grp.site(b)] [STARTED]");
			Assert.True(log.IndexOf(siteA < siteB ? "[grp.site(a)] [FINISHED]" : "[grp.site(b)] [FINISHED]") < Math.Max(siteA, siteB), log);
		}

		[Fact]
		public void PropertiesIncludesAndCallsAreResolved()
		{
			Environment.SetEnvironmentVariable("ALBA_TEST_ENV", "fromenv");
			string work = AlbaRun.Dir();
			string log = AlbaRun.Run("properties.xml", "work", work, "mode", "test");
			// full's condition fails, so ${full} is empty.
			Assert.Contains("combined=B-I full= env=fromenv date=" + DateTime.Now.ToString("yyyy-MM-dd") + " call=file.txt green=1 list=red,green", log);
			Assert.DoesNotContain("skipped ran", log);
			// alba.logfile holds its value only while its condition holds; the run's own log was given.
			Assert.False(File.Exists(Path.Combine(work, "conditional.log")));
			// Without /log, alba.logfile is read from the properties table: its failed condition
			// leaves it empty after a property that holds a table, and the log takes its default name.
			Assert.Contains("[props] [FINISHED] [OK]", AlbaRun.Program("/tasks tasks/properties.xml /p work=props-run;mode=other"));
		}

		[Fact]
		public void TaskManagerLoadsASelectedTasksFileAndXmlText()
		{
			string work = AlbaRun.Dir();
			string task = "<tasks><task name=\"say\" typename=\"@WriteInformation\"><parameters><parameter name=\"message\" value=\"${from.dep} ${from.sel}\" /></parameters></task></tasks>";
			File.WriteAllText(Path.Combine(work, "dep.xml"), "<taskrunner name=\"dep\"><properties><property key=\"from.dep\" value=\"D\" /></properties>" + task + "</taskrunner>");
			File.WriteAllText(Path.Combine(work, "sel.xml"), "<taskrunner name=\"sel\"><properties><property key=\"from.sel\" value=\"S\" /></properties>" + task + "</taskrunner>");
			AlbaZipLib.ZipFile = null;
			AlbaZipLib.Directory = work;
			// The properties of both files are read when the selected tasks come from another file.
			TaskManager manager = new TaskManager();
			manager.Load("dep.xml", "sel.xml", false);
			Assert.Equal("D", manager.Properties["from.dep"]);

			// LoadXml reads task definitions into a manager that has loaded no file.
			new TaskManager().LoadXml("<taskrunner name=\"x\"><properties><property key=\"t\" value=\"1\" /></properties><tasks><task name=\"w\" typename=\"@Wait\"><parameters><parameter name=\"time\" value=\"1\" condition=\"${t}=1\" /></parameters></task></tasks></taskrunner>");
		}

		[Fact]
		public void ForeachRunsOncePerItemInOrderAndPerFile()
		{
			string work = AlbaRun.Dir();
			File.WriteAllText(Path.Combine(work, "a.txt"), "");
			File.WriteAllText(Path.Combine(work, "b.txt"), "");
			string log = AlbaRun.Run("foreach.xml", "work", work);
			Assert.True(log.IndexOf("size large") < log.IndexOf("size medium") && log.IndexOf("size medium") < log.IndexOf("size small"), log);
			Assert.Contains("] " + Path.Combine(work, "a.txt"), log);
			Assert.Contains("] " + Path.Combine(work, "b.txt"), log);
			// A bound item fills two markers of one enumeration and its getlist(); a foreach below
			// another foreach's tasks element runs once per file.
			Assert.Contains("size large large=3 of small,large,medium", log);
			Assert.Contains("[loop.nested(" + Path.Combine(work, "a.txt") + ")]", log);
		}

		[Fact]
		public void ConditionsAreReadAtLoadAndAtStart()
		{
			string log = AlbaRun.Run("conditions.xml");
			Assert.Contains("loadyes ran", log);
			Assert.Contains("startyes ran", log);
			Assert.DoesNotContain("loadno ran", log);
			Assert.DoesNotContain("startno ran", log);
		}

		[Fact]
		public void EventsRunAtStartAndOnFailure()
		{
			string log = AlbaRun.Run("events.xml");
			Assert.Equal(2, Count(log, "event file ran"));
			Assert.True(log.IndexOf("event file ran") < log.IndexOf("[events.fails] [STARTED]"));
			Assert.True(log.LastIndexOf("event file ran") > log.IndexOf("[events] [FINISHED] [NOK]"));
		}

		[Fact]
		public void RetryTimeoutAndUserErrorMessage()
		{
			string work = AlbaRun.Dir();
			string log = AlbaRun.Run("runtime.xml", "work", work);
			Assert.Contains("[runtime.check] [FINISHED] [NOK] 4", log);
			Assert.Contains("[runtime.check] [FINISHED] [OK]", log);
			Assert.Contains("[runtime.sleepy] [FINISHED] [NOK]", log);
			Assert.Contains("[runtime] [FINISHED] [NOK]", log);
			Assert.Contains("runtime.sleepy: sleepy took too long", File.ReadAllText(Path.Combine(work, "user error messages.txt")));
		}

		[Fact]
		public void RemainCopyRerunsWhatFailedAndResetRewritesRunProperties()
		{
			string work = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "remain-run");
			if(Directory.Exists(work))
				Directory.Delete(work, true);
			Directory.CreateDirectory(work);
			File.Copy(AlbaRun.TaskFile("remain.xml"), Path.Combine(work, "remain.xml"));
			AlbaRun.Program("/tasks remain-run/remain.xml /p work=remain-run /remain true /log remain-run/1.log");
			string remain = Path.Combine(work, "Remain." + DateTime.Now.ToString("yyyy-MM-dd"), "remain.xml");
			string copy = File.ReadAllText(remain);
			Assert.Contains("<property key=\"run.good\" value=\"false\" />", copy);
			// notbad succeeds before bad fails and ends with its name; bad is still rerun.
			Assert.Contains("<property key=\"run.bad\" value=\"true\" />", copy);

			File.WriteAllText(Path.Combine(work, "flag.txt"), "");
			string output = AlbaRun.Program("/tasks remain-run/Remain." + DateTime.Now.ToString("yyyy-MM-dd") + "/remain.xml /p work=remain-run /remain true /log remain-run/2.log");
			Assert.Contains("[remain] [FINISHED] [OK]", output);
			Assert.DoesNotContain("good ran", output);
			Assert.False(File.Exists(remain));

			AlbaRun.Program("/tasks remain-run/remain.xml /reset false");
			Assert.Contains("<property key=\"run.bad\" value=\"false\" />", File.ReadAllText(Path.Combine(work, "remain.xml")));
		}
	}
}
