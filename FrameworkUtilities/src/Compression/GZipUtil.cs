using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace Framework.Utilities.Compression
{
	public static class GZipUtil
	{
		/// <summary>
		/// Unpacks every entry of the archive into outputDir; an empty password means none.
		/// Without overwrite, files already there are kept.
		/// </summary>
		public static void UnZip(string zipfile, string outputDir, bool overwrite, string password)
		{
			FastZip fastZip = new FastZip();
			fastZip.Password = string.IsNullOrEmpty(password) ? null : password;
			fastZip.ExtractZip(zipfile, outputDir, overwrite ? FastZip.Overwrite.Always : FastZip.Overwrite.Never, null, null, null, true);
		}

		/// <summary>
		/// Returns the text of the entry whose name, or file name within the archive, is entryName.
		/// </summary>
		public static string ExtractFile(string zipfile, string entryName, string password)
		{
			using(ZipFile zip = new ZipFile(zipfile))
			{
				zip.Password = string.IsNullOrEmpty(password) ? null : password;
				foreach(ZipEntry entry in zip)
				{
					if(entry.IsFile && (entry.Name == entryName || Path.GetFileName(entry.Name) == entryName))
					{
						using(StreamReader reader = new StreamReader(zip.GetInputStream(entry), Encoding.UTF8, true))
							return reader.ReadToEnd();
					}
				}
			}
			throw new FileNotFoundException("The archive " + zipfile + " holds no file " + entryName, entryName);
		}
	}

	public static class ZipHelper
	{
		/// <summary>
		/// Returns a zip archive, as bytes, that holds text under entryName.
		/// </summary>
		public static byte[] CompressString(string text, string entryName)
		{
			MemoryStream buffer = new MemoryStream();
			using(ZipOutputStream zip = new ZipOutputStream(buffer))
			{
				zip.PutNextEntry(new ZipEntry(entryName));
				byte[] data = Encoding.UTF8.GetBytes(text);
				zip.Write(data, 0, data.Length);
			}
			return buffer.ToArray();
		}
	}
}
