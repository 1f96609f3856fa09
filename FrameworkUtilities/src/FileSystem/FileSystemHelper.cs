using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using Framework.Utilities.Logging;

namespace Framework.Utilities.FileSystem
{
	public static class FileSystemHelper
	{
		public static void CreateDirectory(string dir)
		{
			Directory.CreateDirectory(dir);
		}

		public static void CopyFile(string src, string dst, bool overwrite)
		{
			CopyFile(src, dst, overwrite, true);
		}

		/// <summary>
		/// Reads the source with sharing, so a file held open for writing (the log) can be copied.
		/// With terminateLock, a destination that cannot be overwritten is unlocked and the copy
		/// tried once more.
		/// </summary>
		public static void CopyFile(string src, string dst, bool overwrite, bool terminateLock)
		{
			try
			{
				Copy(src, dst, overwrite);
			}
			catch(IOException)
			{
				if(!terminateLock || !overwrite || !File.Exists(dst))
					throw;
				TerminateLockForFile(dst);
				Copy(src, dst, overwrite);
			}
		}

		private static void Copy(string src, string dst, bool overwrite)
		{
			using(FileStream input = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using(FileStream output = new FileStream(dst, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
			{
				input.CopyTo(output);
			}
			File.SetLastWriteTime(dst, File.GetLastWriteTime(src));
		}

		public static void DeleteFile(string path)
		{
			if(File.Exists(path))
				File.Delete(path);
		}

		public static void DeleteFiles(string dir, string pattern)
		{
			foreach(string file in Directory.GetFiles(dir, pattern))
				File.Delete(file);
		}

		public static void DeleteDirectory(string dir, bool recursive)
		{
			if(Directory.Exists(dir))
				Directory.Delete(dir, recursive);
		}

		/// <summary>
		/// A file moved onto its own path stays where it is.
		/// </summary>
		public static void MoveFile(string src, string dst, bool overwrite)
		{
			if(Path.GetFullPath(src) == Path.GetFullPath(dst))
				return;
			if(overwrite)
				DeleteFile(dst);
			File.Move(src, dst);
		}

		public static void MoveDirectory(string src, string dst)
		{
			Directory.Move(src, dst);
		}

		/// <summary>
		/// Replaces every occurrence of original, keeping the file's encoding: a byte-order mark
		/// names it and is written back; a file without one is UTF-8 when its bytes are, and
		/// otherwise read a byte a character (Latin-1), so every byte outside the replaced text is
		/// kept.
		/// </summary>
		public static void ReplaceInFile(string file, string original, string replacement)
		{
			string text;
			byte[] bytes = File.ReadAllBytes(file);
			Encoding encoding = new UTF8Encoding(false, true);
			try
			{
				encoding.GetString(bytes);
			}
			catch(DecoderFallbackException)
			{
				encoding = Encoding.GetEncoding(28591);
			}
			using(StreamReader reader = new StreamReader(new MemoryStream(bytes), encoding, true))
			{
				text = reader.ReadToEnd();
				encoding = reader.CurrentEncoding;
			}
			File.WriteAllText(file, text.Replace(original, replacement), encoding);
		}

		public static void TerminateLockForFile(string file)
		{
			TerminateLockForFile("unlocker.exe", file, true);
		}

		/// <summary>
		/// Runs the unlocking tool on the file. A tool that cannot be started is only logged, so
		/// the caller's retry reports the real failure.
		/// </summary>
		public static void TerminateLockForFile(string tool, string file, bool wait)
		{
			try
			{
				Process process = Process.Start(new ProcessStartInfo(tool, "\"" + file + "\"") { UseShellExecute = false });
				if(wait)
					process.WaitForExit();
			}
			catch(Win32Exception e)
			{
				DefaultLogger.WriteWarning("Could not start " + tool + " to unlock " + file + ": " + e.Message);
			}
		}
	}
}
