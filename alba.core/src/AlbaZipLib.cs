/*
 * Holds process-wide static settings that decide where task XML comes from: either a plain
 * directory, or a zip archive with a password. GetXml reads the named file from whichever source
 * is set, so ZipFile, ZipPassword or Directory must be assigned before the first load.
 */
using System;
using Framework.Utilities.Compression;
using Framework.Utilities.Logging;

using System.IO;
using System.Xml;


namespace alba.core
{
	/// <summary>
	/// Summary description for AlbaZipLib.
	/// </summary>
	public class AlbaZipLib
	{
		private static string mDir = string.Empty;
		private static string mZipFile; 
		public static string ZipPassword;
		/// <summary>
		/// Empty, or null once ZipFile is set to null, means unset and falls back to the
		/// application base directory.
		/// </summary>
		public static string Directory
		{
			get
			{
				if(string.IsNullOrEmpty(mDir))
				{
					return System.AppDomain.CurrentDomain.BaseDirectory;
				}
				else
				{
					return mDir;
				}
			}
			set
			{
				mDir = value;
			}
		}
		public static string ZipFile
		{
			get
			{
				return mZipFile;
			}
			set
			{
				// Setting ZipFile also moves Directory to the archive's folder, so later directory
				// lookups follow the archive.
				mDir = System.IO.Path.GetDirectoryName(value);
				mZipFile = value;
			}
		}

		public static System.Xml.XmlDocument GetXml(string filename)
		{
			if(ZipFile == null || ZipFile.Equals(string.Empty))
			{
				XmlDocument xdoc = new XmlDocument();
				xdoc.Load(System.IO.Path.Combine(Directory, filename));
				return xdoc;
			}
			else
			{
				// Inside the archive only the bare file name is looked up, so any folder part of
				// filename is dropped.
				filename = System.IO.Path.GetFileName(filename);
				string content = GZipUtil.ExtractFile(ZipFile, filename, ZipPassword);
				// An entry that extracts to empty text is rejected before any XML parsing.
				if(content.Length == 0)
				{
					throw new System.ApplicationException("Xml file empty!");
				}
				XmlDocument xdoc = new XmlDocument();
				xdoc.LoadXml(content);		
				return xdoc;
			}			
		}		


	}
}
