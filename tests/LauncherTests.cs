using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace alba.Tests
{
	public class LauncherTests
	{
		[Fact]
		public void LegacyLinkStartsFrontendWithItsArguments()
		{
			string launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Garderex.Legacy.Link.exe");
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + launcher + "\" one \"two words\"") { UseShellExecute = false, RedirectStandardOutput = true };
			using(Process process = Process.Start(start))
			{
				// The launcher does not wait; Frontend writes to the same output, which ends when both have.
				string output = process.StandardOutput.ReadToEnd();
				Assert.Contains("Frontend started with 2 argument(s)\none\ntwo words", output);
			}
		}
	}
}
