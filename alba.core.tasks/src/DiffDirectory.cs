using System;
using System.Collections;
using System.IO;
using System.ComponentModel;
using ICSharpCode.SharpZipLib.Checksum;
using Framework.Utilities.Logging;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to bring all files from one directory which are not in another directory
	/// This task can be used in combination with the database script creation task
	/// 
	/// Example on how the task cant be used in an xml file.
	/// The task will copy all files which are not in directory c:\install_base\release\database_scripts\source_database_new to the directory
	/// c:\install_base\release\database_scripts\source_database_new_diff
	/// <tasks>
	///   <DiffDirectory source.directory="c:\install_base\release\database_scripts\source_database_new" compare.directory="c:\install_base\release\database_scripts\source_database_previous" output.directory="c:\install_base\release\database_scripts\source_database_new_diff"/>
	/// <tasks>
	/// </summary>
	public class DiffDirectory : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			string srcDir = parameters["source.directory"].ToString();
			string cmpDir = parameters["compare.directory"].ToString();
			string outputDir = parameters["output.directory"].ToString();
			this.CompareDirectories(srcDir, cmpDir, outputDir);
		}

		/// <summary>
		/// Copies all files in a directory which have changed since the files where copied into the src direcotyr
		/// </summary>
		/// <param name="src"></param>
		/// <param name="cmp"></param>
		/// <param name="dst"></param>
		private void CompareDirectories(string src, string cmp, string dst)
		{
			string cmpFile, srcFile, dstFile;
			int fileCopied = 0;
			try
			{
				// The output folder is created before the scan, so it exists even when no file is
				// copied.
				FileSystemHelper.CreateDirectory(dst);

				//Find files in the source folder
				string[] files = Directory.GetFiles(src);
				foreach (string f in files)
				{
					FileInfo fi = new FileInfo(f);
					srcFile = Path.Combine(src, fi.Name);
					cmpFile = Path.Combine(cmp, fi.Name);
					dstFile = Path.Combine(dst, fi.Name);
					// A file that is missing from the compare folder is new and is always copied.
					if (!File.Exists(cmpFile))
					{
						FileSystemHelper.CopyFile(srcFile, dstFile, true);
                        fileCopied++;
					}
                    else
                    {
                        FileInfo srcFi = new FileInfo(srcFile);
                        FileInfo cmpFi = new FileInfo(cmpFile);
                        //if the sizes are different then
                        //we can definitely say that they
                        //are different files
                        if (srcFi.Length != cmpFi.Length)
                        {
                            FileSystemHelper.CopyFile(srcFile, dstFile, true);
                            fileCopied++;
                        }
                        else
                        {
                            // If the size is the same, we still need to make sure because
                            // the bit underneath could have been changed
                            if (IsFilesIdentical(srcFi.FullName, cmpFi.FullName) == false)
                            {
                                FileSystemHelper.CopyFile(srcFile, dstFile, true);
                                fileCopied++;
                            }
                        }
                    }
				}
			}
			catch(Exception e)
			{
				throw e;
			}
			
		}

		/// <summary>
		/// Comapare if file are identical
		/// </summary>
		/// <param name="fileName1"></param>
		/// <param name="fileName2"></param>
		/// <returns></returns>
		private bool IsFilesIdentical(string fileName1, string fileName2) 
		{ 
			// Each file is read fully into memory, and the cast to int limits this to files under
			// 2 GB.
			FileStream nfs1 = File.OpenRead(fileName1); 
			byte[] file1 = new byte[nfs1.Length]; 
			// Assumes one Read call returns the whole file; the return value is not checked.
			nfs1.Read(file1, 0, (int)nfs1.Length); 
			nfs1.Close(); 
			Crc32 crc = new Crc32();             
			crc.Reset(); 
			crc.Update(file1);

			FileStream nfs2 = File.OpenRead(fileName2); 
			byte[] file2 = new byte[nfs2.Length]; 
			nfs2.Read(file2, 0, (int)nfs2.Length); 
			nfs2.Close(); 
			Crc32 crc2 = new Crc32();             
			crc2.Reset(); 
			crc2.Update(file2); 
			// Only the two CRC32 values are compared, never the bytes themselves.
			if (crc.Value == crc2.Value) 
				return true; 
			else return false; 
		}
	}
}
