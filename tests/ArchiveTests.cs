/*
 * Builds zip archives with SharpZipLib, one plain and one password-protected, plus a cab made by
 * gcab, then runs archives.xml against them and checks what was unpacked, packed and extracted,
 * and what the log says. A second test runs a task file and its include straight from a password
 * archive through AlbaRun.Start. That test then sets the static AlbaZipLib.ZipFile back to null,
 * so later reads come from the application folder again.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using alba.core;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace alba.Tests
{
	public class ArchiveTests
	{
		/// <summary>
		/// namesAndTexts alternates entry name and UTF-8 text, so "a.txt", "zipped a", "b.txt",
		/// "zipped b" gives two entries; a null password writes entries without encryption.
		/// </summary>
		private static void MakeZip(string zip, string password, params string[] namesAndTexts)
		{
			using(ZipOutputStream output = new ZipOutputStream(File.Create(zip)))
			{
				output.Password = password;
				for(int i = 0; i < namesAndTexts.Length; i += 2)
				{
					output.PutNextEntry(new ZipEntry(namesAndTexts[i]));
					byte[] data = Encoding.UTF8.GetBytes(namesAndTexts[i + 1]);
					output.Write(data, 0, data.Length);
				}
			}
		}

		[Fact]
		public void ArchiveTasksUnpackPackAddAndExtractCab()
		{
			string work = AlbaRun.Dir();
			MakeZip(Path.Combine(work, "plain.zip"), null, "a.txt", "zipped a", "b.txt", "zipped b");
			MakeZip(Path.Combine(work, "secret.zip"), "xyzzy", "c.txt", "zipped c");
			Directory.CreateDirectory(Path.Combine(work, "plain"));
			// This file already exists before unpacking, and it must still read "kept" afterwards,
			// while b.txt comes from the zip.
			File.WriteAllText(Path.Combine(work, "plain", "a.txt"), "kept");
			File.WriteAllText(Path.Combine(work, "extra.txt"), "extra");
			File.WriteAllText(Path.Combine(work, "in-cab.txt"), "from the cab");
			// gcab packs in-cab.txt into files.cab inside work; WaitForExit makes sure the cab
			// exists before the run reads it.
			Process.Start(new ProcessStartInfo("gcab", "-c -n files.cab in-cab.txt") { WorkingDirectory = work, UseShellExecute = false }).WaitForExit();
			// StubBin goes first on PATH, so cabarc.exe and the other Windows programs the tasks
			// start are found among the scripts there.
			Environment.SetEnvironmentVariable("PATH", AlbaRun.StubBin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

			string log = AlbaRun.Run("archives.xml", "work", work, "bin", AlbaRun.StubBin);
			Assert.Equal("kept", File.ReadAllText(Path.Combine(work, "plain", "a.txt")));
			Assert.Equal("zipped b", File.ReadAllText(Path.Combine(work, "plain", "b.txt")));
			Assert.Equal("zipped c", File.ReadAllText(Path.Combine(work, "secret", "c.txt")));
			using(ZipFile made = new ZipFile(Path.Combine(work, "made.zip")))
			{
				Assert.NotNull(made.GetEntry("a.txt"));
				Assert.NotNull(made.GetEntry("b.txt"));
				Assert.NotNull(made.GetEntry("extra.txt"));
			}
			Assert.Equal("from the cab", File.ReadAllText(Path.Combine(work, "cab dir", "in-cab.txt")));
			// The run must still finish OK even though cabarc.exe fails on extra.txt and
			// no-such.zip is missing, so neither failure may stop it.
			Assert.Contains("cabarc.exe failed with exit code 1 on " + work + "/extra.txt", log);
			Assert.Contains("The file " + work + "/no-such.zip does not exist!", log);
			Assert.Contains("[archives] [FINISHED] [OK]", log);
		}

		[Fact]
		public void TaskFileIsReadFromAPasswordArchive()
		{
			string work = AlbaRun.Dir();
			string zip = Path.Combine(work, "bundle.zip");
			MakeZip(zip, "pw",
				"main.xml", "<taskrunner name=\"zipped\"><includes><file name=\"inc.xml\" /></includes><tasks><task name=\"say\" typename=\"@WriteInformation\"><parameters><parameter name=\"message\" value=\"${said}\" /></parameters></task></tasks></taskrunner>",
				"inc.xml", "<taskrunner name=\"inc\"><properties><property key=\"said\" value=\"read from the archive\" /></properties></taskrunner>");
			Hashtable table = new Hashtable();
			table["work"] = work;
			// Start is called with the archive and its password, so main.xml, its include inc.xml
			// and the ${said} property all come from inside bundle.zip.
			string log = AlbaRun.Start(zip, "pw", "main.xml", table);
			// ZipFile is static and tests run one at a time, so it is reset at once; otherwise
			// later tests would read their task files from bundle.zip.
			AlbaZipLib.ZipFile = null;
			Assert.Contains("[zipped.say] read from the archive", log);
			// With the archive set back to null, files are read from the application folder again.
			Assert.Equal("cmdline", AlbaZipLib.GetXml("tasks/cmdline.xml").DocumentElement.GetAttribute("name"));
		}
	}
}
