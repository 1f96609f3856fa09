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

		public static void MoveFile(string src, string dst, bool overwrite)
		{
			if(overwrite)
				DeleteFile(dst);
			File.Move(src, dst);
		}

		public static void MoveDirectory(string src, string dst)
		{
			Directory.Move(src, dst);
		}

		/// <summary>
		/// Replaces every occurrence of original, keeping the file's encoding.
		/// </summary>
		public static void ReplaceInFile(string file, string original, string replacement)
		{
			string text;
			Encoding encoding;
			using(StreamReader reader = new StreamReader(file, true))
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
