using System.Collections;
using System.Diagnostics;
using Framework.Utilities.Logging;

namespace alba.core.tasks
{
	/// <summary>
	/// Runs filename with arguments, or "cmd.exe /c arguments" when useCmdExe is "true", and waits
	/// for it. The exit code is stored in the global property that exitcode.return.value names.
	/// </summary>
	public class CommandLine : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string filename = "cmd.exe";
			string arguments = PropertyHelper.GetParameterValue(parameters, "arguments", "");
			if(PropertyHelper.GetParameterValue(parameters, "useCmdExe", "false") == "true")
				arguments = "/c " + arguments;
			else
				filename = PropertyHelper.GetParameterValue(parameters, "filename");

			DefaultLogger.WriteInformation("Running " + filename + " " + arguments);
			int exitCode;
			using(Process process = Process.Start(new ProcessStartInfo(filename, arguments) { UseShellExecute = false }))
			{
				process.WaitForExit();
				exitCode = process.ExitCode;
			}
			DefaultLogger.WriteInformation(filename + " ended with exit code " + exitCode);

			string exitCodeProperty = PropertyHelper.GetParameterValue(parameters, "exitcode.return.value", "");
			if(exitCodeProperty.Length > 0)
				GlobalProperties.AddProperty(exitCodeProperty, exitCode.ToString());
		}
	}
}
