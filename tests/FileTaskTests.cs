/*
 * Prepares a fresh work folder of Latin-1 files, runs files.xml, checks.xml and xml.xml through
 * AlbaRun.Run, and then compares the files left on disk and the lines in the log. The checks cover
 * byte-exact encodings after replace and move, check results stored as global properties, a check
 * that fails once a file is removed, and XML edits. Running xml.xml twice must not duplicate the
 * datasource it writes.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace alba.Tests
{
	/// <summary>
	/// The built-in tasks that work on files, XML and global properties, run from task files.
	/// </summary>
	public class FileTaskTests
	{
		/// <summary>
		/// Code page 28591 writes ü and ß as one byte each, with no byte-order mark, so the
		/// raw-byte comparisons after the run are exact.
		/// </summary>
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		/// <summary>
		/// Creates any missing parent folders, so names such as "src/a.txt" work, and returns the
		/// full path for later reads.
		/// </summary>
		private static string Write(string dir, string name, string text)
		{
			string path = Path.Combine(dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text, Latin1);
			return path;
		}

		[Fact]
		public void FileTasksCopyMoveRenameReplaceCompareAndDelete()
		{
			string work = AlbaRun.Dir();
			// A Windows-1252 file without a byte-order mark.
			Write(work, "src/a.txt", "alpha text \u00fc\u00df");
			Write(work, "src/b.txt", "beta");
			Write(work, "cmp/a.txt", "alpha text \u00fc\u00df");
			Write(work, "cmp/b.txt", "beta!");
			// These bytes are plain ASCII and so also valid UTF-8; after the run the file must
			// hold UTF-8 "ä" in place of "a", still with no mark.
			Write(work, "list.txt", "a\r\nb\r\n");
			Directory.CreateDirectory(Path.Combine(work, "copy"));
			// Both folders exist before the run; afterwards copy must be empty and movedfiles must
			// be gone.
			Directory.CreateDirectory(Path.Combine(work, "movedfiles"));

			string log = AlbaRun.Run("files.xml", "work", work);
			Assert.Contains("[files] [FINISHED] [OK]", log);
			// A move of a missing file is logged, yet the run still finishes OK.
			Assert.Contains("The file to move does not exist!", log);
			// Replaced, and moved onto itself, the file keeps every other byte and gains no mark.
			Assert.Equal(Latin1.GetBytes("omega text \u00fc\u00df"), File.ReadAllBytes(Path.Combine(work, "moved.txt")));
			// A file whose bytes are UTF-8 stays UTF-8, without a mark.
			Assert.Equal(new UTF8Encoding(false).GetBytes("\u00e4\r\nb\r\n"), File.ReadAllBytes(Path.Combine(work, "list.txt")));
			Assert.True(File.Exists(Path.Combine(work, "fromlist2", "a.txt")) && File.Exists(Path.Combine(work, "fromlist2", "b.txt")));
			Assert.False(Directory.Exists(Path.Combine(work, "fromlist")));
			Assert.Empty(Directory.GetFiles(Path.Combine(work, "copy")));
			Assert.False(Directory.Exists(Path.Combine(work, "movedfiles")));
			Assert.False(File.Exists(Path.Combine(work, "src", "a.txt")));
			// Of the two files, only b.txt differs between src and cmp ("beta" against "beta!"),
			// so the diff folder must hold b.txt alone.
			Assert.Equal(new[] { Path.Combine(work, "diff", "b.txt") }, Directory.GetFiles(Path.Combine(work, "diff")));
			Assert.Empty(Directory.GetFiles(Path.Combine(work, "cmp")));
			// log-copy.txt is a copy of the run's log that must already include deletedir's start.
			Assert.Contains("[files.deletedir] [STARTED]", File.ReadAllText(Path.Combine(work, "log-copy.txt")));
		}

		[Fact]
		public void CheckTasksStoreWhatTheyFindInGlobalProperties()
		{
			string work = AlbaRun.Dir();
			Write(work, "data/a.txt", "a needle here");
			Write(work, "data/b.txt", "b");
			Environment.SetEnvironmentVariable("ALBA_CHECKS_ENV", "checked");
			string log = AlbaRun.Run("checks.xml", "work", work);
			// The expected time is read from the file after the run and formatted to the second,
			// so it matches whatever the check task stored.
			string modified = File.GetLastWriteTime(Path.Combine(work, "data", "a.txt")).ToString("yyyy-MM-dd HH:mm:ss");
			Assert.Contains("WARNING [checks.show] both=true dir=false any=true count=2 modified=" + modified + " contains=true version=1.2.3 env=checked", log);
			Assert.Contains("File " + work + "/no-such-file.txt doesn't contain string: needle", log);
			Assert.Contains("[checks] [FINISHED] [OK]", log);

			// With b.txt gone only one file is left, so the file-count check reports too few files
			// and the run ends NOK.
			File.Delete(Path.Combine(work, "data", "b.txt"));
			log = AlbaRun.Run("checks.xml", "work", work);
			Assert.Contains("has too few files", log);
			Assert.Contains("[checks] [FINISHED] [NOK]", log);
		}

		[Fact]
		public void XmlTasksEditAFileAndAddDatasourceWritesOne()
		{
			string work = AlbaRun.Dir();
			// The run must raise the port to 8080, rename the name element and drop the obsolete
			// element.
			string config = Write(work, "config.xml", "<config>\n<server port=\"80\" />\n<name>old</name>\n<obsolete value=\"1\" />\n</config>");
			Assert.Contains("[xml] [FINISHED] [OK]", AlbaRun.Run("xml.xml", "work", work));
			string text = File.ReadAllText(config);
			Assert.Contains("<server port=\"8080\" />", text);
			Assert.Contains("<name>renamed</name>", text);
			Assert.DoesNotContain("obsolete", text);
			string datasource = File.ReadAllText(Path.Combine(work, "deploy", "mssql-ds.xml"));
			Assert.Contains("<jndi-name>jdbc/AppDS</jndi-name>", datasource);
			// The C# string doubles the backslash; the file holds a single one before SQLEXPRESS.
			Assert.Contains("<connection-url>jdbc:sqlserver://localhost\\SQLEXPRESS;DatabaseName=appdb;SelectMethod=cursor</connection-url>", datasource);

			Assert.Contains("[xml] [FINISHED] [OK]", AlbaRun.Run("xml.xml", "work", work));
			datasource = File.ReadAllText(Path.Combine(work, "deploy", "mssql-ds.xml"));
			// After a second run on the same folder, jdbc/AppDS appears only once, because its
			// first and last index are equal.
			Assert.Equal(datasource.IndexOf("jdbc/AppDS"), datasource.LastIndexOf("jdbc/AppDS"));
		}
	}
}
