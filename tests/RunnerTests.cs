/*
 * Runs the example task file end to end through AlbaRun.Program, then checks both the returned
 * output and the log it writes under the base directory.
 */
using System;
using System.IO;
using Xunit;

namespace alba.Tests
{
	public class RunnerTests
	{
		[Fact]
		public void ExampleRunsEveryTaskInOrderAndEndsOk()
		{
			string output = AlbaRun.Program("/tasks ../../../../examples/example.xml /log example-run/example.log");
			Assert.True(output.Contains("[example] [FINISHED] [OK]"), output);
			string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example-run", "example.log"));
			Assert.Contains("Hello from alba on", log);
			Assert.Contains("Details: alba.core.tasks.dll is in place", log);
			Assert.Contains("[example.nested.inner] A task of the subtasks file", log);
			Assert.Contains("[finished.done] Every task ended well", log);
			Assert.Contains("[example] [FINISHED] [OK]", log);
			// The colour lines must appear as green, then blue, then red, which shows that the
			// tasks ran in sequence.
			Assert.True(log.IndexOf("Colour green") < log.IndexOf("Colour blue") && log.IndexOf("Colour blue") < log.IndexOf("Colour red"));
		}
	}
}
