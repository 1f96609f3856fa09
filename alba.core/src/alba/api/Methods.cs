/*
 * Holds the methods that @[...] calls in property values reach by name through reflection; each of
 * them takes and returns strings. GetParentDirectory walks up the folder tree, and the shortcut
 * methods read a shell shortcut's target or its arguments.
 */
using System;
using Framework.Utilities;
using alba.core;


using System.IO;
using System.Resources;
using Framework.Utilities.Logging;

namespace alba.api
{
	/// <summary>
	/// Summary description for Methods.
	/// </summary>
	internal class Methods
	{
		/// <param name="StartDir">Start directory of search<example>c:\application\dir\bin\debug\</example> </param>
		/// <param name="FileName">FileName to be found<example>someconfigfile.exe.config</example> </param>
		public string GetParentDirectory(string StartDir, string FileName)
		{
			try
			{
				bool NotFound = true;
				string LastfullName = StartDir;
              
				// The search starts at StartDir's parent, so a file inside StartDir itself is not
				// found; e.g. StartDir C:\a\b with the file in C:\a returns C:\a. Past the root
				// GetParent yields null, the next access throws, and the catch turns that into a
				// not-found error.
				while(NotFound)
				{
					System.IO.DirectoryInfo diParentDir = System.IO.Directory.GetParent(LastfullName);
					if(System.IO.File.Exists(System.IO.Path.Combine(diParentDir.FullName, FileName)))
					{
						LastfullName = diParentDir.FullName;
						break;
					}
					else
					{
						LastfullName = diParentDir.FullName;
					}
				}
				return LastfullName;
			}
			catch(System.Exception)
			{
				throw new System.ApplicationException("No parent directory with file " + FileName + " was found!");
			}
		}

		public string GetShortcutTargetPath(string SpecialFolderName, string filename)
		{
			ShellLinks.ShellShortcut x = new ShellLinks.ShellShortcut(SpecialFolderName, filename);
			return x.Path;
		}
		public string GetShortcutArguments(string SpecialFolderName, string filename)
		{
			ShellLinks.ShellShortcut x = new ShellLinks.ShellShortcut(SpecialFolderName, filename);
			return x.Arguments;
		}
		public string GetFileNameFromPath(string path)
		{
			return System.IO.Path.GetFileName(path);
		}
        
	}
}
