using System;
using System.Diagnostics;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace alba.Tests
{
	/// <summary>
	/// RunDTSPackage on the SSIS/DTS stand-in, and the SQL Server tasks reaching their connection
	/// (no SQL Server runs here).
	/// </summary>
	public class SqlTaskTests
	{
		/// <summary>
		/// Runs dts.xml on a copy of the package named without a folder, in the current folder.
		/// </summary>
		private static string RunByBareName(string package)
		{
			string bare = Guid.NewGuid().ToString("N") + Path.GetExtension(package);
			File.Copy(package, bare);
			try
			{
				return AlbaRun.Run("dts.xml", "package", bare);
			}
			finally
			{
				File.Delete(bare);
			}
		}

		[Fact]
		public void RunDtsxPackageSetsItsVariablesAndExecutes()
		{
			string work = AlbaRun.Dir();
			string package = Path.Combine(work, "load.dtsx");
			File.WriteAllText(package, "<DTS:Executable xmlns:DTS=\"www.microsoft.com/SqlServer/Dts\" DTS:ObjectName=\"load\"><DTS:Variables>"
				+ "<DTS:Variable DTS:ObjectName=\"Batch\" DTS:Namespace=\"User\"><DTS:VariableValue DTS:DataType=\"8\">1</DTS:VariableValue></DTS:Variable>"
				+ "</DTS:Variables></DTS:Executable>");
			string log = AlbaRun.Run("dts.xml", "work", work, "package", package);
			Assert.Contains("Change variable:Batch = 1 to Batch = 7", log);
			Assert.Contains("DTSX package executed : Success", log);
			Assert.Contains("[dts] [FINISHED] [OK]", log);

			Assert.Contains("[dts] [FINISHED] [OK]", RunByBareName(package));
		}

		[Fact]
		public void RunDtsPackageLoadsAndRaisesItsEvents()
		{
			string work = AlbaRun.Dir();
			string package = Path.Combine(work, "legacy.dts");
			File.WriteAllText(package, "package");
			string log = AlbaRun.Run("dts.xml", "work", work, "package", package, "loglevel", "4");
			Assert.Contains("Batch = 7", log);
			Assert.Contains("OnStart, Event Source:legacy", log);
			Assert.Contains("OnFinish, Event Source:legacy", log);
			Assert.Contains("[dts] [FINISHED] [OK]", log);

			Assert.Contains("[dts] [FINISHED] [OK]", RunByBareName(package));

			log = AlbaRun.Run("dts.xml", "package", Path.Combine(work, "missing.dts"));
			Assert.Contains("COM Exception in DTS package execution. Package:missing", log);
			Assert.Contains("[dts] [FINISHED] [NOK]", log);
		}

		[Fact]
		public void SqlTasksGetAsFarAsTheServerConnection()
		{
			string work = AlbaRun.Dir();
			File.WriteAllText(Path.Combine(work, "image.txt"), "image");
			// An osql that writes down its arguments, one a line.
			File.WriteAllText(Path.Combine(work, "osql"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/osql.args\"\n");
			Process.Start("chmod", "+x " + Path.Combine(work, "osql")).WaitForExit();
			Environment.SetEnvironmentVariable("PATH", work + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			string log = AlbaRun.Run("sql.xml", "work", work);
			// RunScript hands osql each value with spaces as one argument.
			Assert.Equal(new[] { "-S", "127.0.0.1", "-U", "sa", "-P", "x y", "-d", "master", "-i" + work + "/my script.sql", "-o", work + "/my output.txt" },
				File.ReadAllLines(Path.Combine(work, "osql.args")));
			// SqlClient tasks, and Shrink through Execute, fail on the refused connection.
			foreach(string task in new[] { "execute", "shrink2000" })
				Assert.Contains("[sql." + task + "] Error: sql." + task + ". Reason: Snix_Connect", log);
			// SMO reaches Microsoft.Data.SqlClient, whose .NET Framework build needs Windows.
			Assert.Contains("[sql.smobackup] Error: sql.smobackup. Reason: The type initializer for 'Microsoft.Data.SqlClient.SqlClientEventSource'", log);
			// InsertFileAsImage needs no server: it writes the file, zipped, to output.filename.
			using(ZipFile image = new ZipFile(Path.Combine(work, "image.zip")))
				Assert.NotNull(image.GetEntry("image.txt"));
		}
	}
}
