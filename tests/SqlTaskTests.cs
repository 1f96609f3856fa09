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

			log = AlbaRun.Run("dts.xml", "package", Path.Combine(work, "missing.dts"));
			Assert.Contains("COM Exception in DTS package execution. Package:missing", log);
			Assert.Contains("[dts] [FINISHED] [NOK]", log);
		}

		[Fact]
		public void SqlTasksGetAsFarAsTheServerConnection()
		{
			string work = AlbaRun.Dir();
			File.WriteAllText(Path.Combine(work, "image.txt"), "image");
			string log = AlbaRun.Run("sql.xml", "work", work);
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
