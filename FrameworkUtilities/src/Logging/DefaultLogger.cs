/*
 * Every message goes through the private Write, which drops levels above LogLevel, builds one
 * timestamped line with the level and thread name, and emits it under the shared lock. Init closes
 * any earlier writer before it opens the file again, and records the file's folder;
 * UserErrorMessage places its own file in that folder.
 */
using System;
using System.IO;
using System.Threading;

namespace Framework.Utilities.Logging
{
	/// <summary>
	/// A lower number means more severe, which is what Write's level &gt; LogLevel test relies on:
	/// with LogLevel Warning (2), Error and Warning are kept, and Information (3) and Debug_f (4)
	/// are dropped.
	/// </summary>
	public enum LogLevelEnum
	{
		Error = 1,
		Warning = 2,
		Information = 3,
		Debug_f = 4
	}

	public enum MessageTypeENUM
	{
		Information,
		Warning,
		Error
	}

	/// <summary>
	/// Process-wide log: every line goes to the console and, once Init has opened it, to the log
	/// file. Lines above LogLevel are dropped.
	/// </summary>
	public static class DefaultLogger
	{
		/// <summary>
		/// Guards writer across Init, Close and Write, so a line is never written to a writer that
		/// is being closed or replaced.
		/// </summary>
		private static readonly object sync = new object();
		private static StreamWriter writer;
		private static string logPath = string.Empty;

		public static LogLevelEnum LogLevel = LogLevelEnum.Information;

		/// <summary>
		/// Folder of the log file; empty until Init has run.
		/// </summary>
		public static string LogPath
		{
			get { return logPath; }
		}

		public static void Init(bool overrideRunAttribute, string logfile, bool append, string header)
		{
			lock(sync)
			{
				Close();
				// FileShare.ReadWrite lets other code open and read the log while it is held.
				// AutoFlush below puts each line in the file at once.
				writer = new StreamWriter(new FileStream(logfile, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
				writer.AutoFlush = true;
				// A relative logfile is resolved against the current directory before its folder
				// is taken.
				logPath = Path.GetDirectoryName(Path.GetFullPath(logfile));
				writer.WriteLine(header);
				if(overrideRunAttribute)
					writer.WriteLine("Run attributes of the tasks are overridden: every task runs.");
			}
		}

		public static void Close()
		{
			lock(sync)
			{
				if(writer != null)
					writer.Close();
				// Once the writer is null, Write still reaches the console.
				writer = null;
			}
		}

		public static void WriteDebug(string message) { Write(LogLevelEnum.Debug_f, message, null); }
		public static void WriteDebug(string message, Exception e) { Write(LogLevelEnum.Debug_f, message, e); }
		public static void WriteInformation(string message) { Write(LogLevelEnum.Information, message, null); }
		public static void WriteWarning(string message) { Write(LogLevelEnum.Warning, message, null); }
		public static void WriteWarning(string message, Exception e) { Write(LogLevelEnum.Warning, message, e); }
		public static void WriteError(string message) { Write(LogLevelEnum.Error, message, null); }
		public static void WriteError(string message, Exception e) { Write(LogLevelEnum.Error, message, e); }

		public static void MyInfoMessage(MessageTypeENUM messageType, string message)
		{
			// Maps Error and Warning to the same level, and any other value to Information.
			Write(messageType == MessageTypeENUM.Error ? LogLevelEnum.Error : messageType == MessageTypeENUM.Warning ? LogLevelEnum.Warning : LogLevelEnum.Information, message, null);
		}

		private static void Write(LogLevelEnum level, string message, Exception e)
		{
			if(level > LogLevel)
				return;
			// Debug_f prints as "DEBUG" and every other level as its upper-cased name, such as
			// "WARNING". An unnamed thread has a null name, which leaves the brackets empty.
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + (level == LogLevelEnum.Debug_f ? "DEBUG" : level.ToString().ToUpper())
				+ " [" + Thread.CurrentThread.Name + "] " + message;
			// The exception's full ToString, with its stack trace, goes on the lines after the
			// message.
			if(e != null)
				line += Environment.NewLine + e;
			lock(sync)
			{
				Console.WriteLine(line);
				if(writer != null)
					writer.WriteLine(line);
			}
		}
	}

	/// <summary>
	/// Collects the user error messages of failed tasks in a file beside the log.
	/// </summary>
	public static class UserErrorMessage
	{
		public static void WriteErrorMessage(string taskName, string message, Exception e)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + taskName + ": " + message;
			if(e != null)
				line += " (" + e.Message + ")";
			// Before Init, LogPath is empty, so the bare file name is used and resolved against
			// the current directory.
			File.AppendAllText(Path.Combine(DefaultLogger.LogPath, "user error messages.txt"), line + Environment.NewLine);
		}
	}
}
