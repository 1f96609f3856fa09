/*
 * Collects a task file together with every file it includes, directly or through other includes,
 * by reading each file's taskrunner/includes/file entries through AlbaZipLib. GetIncludes returns
 * the files in reverse order of discovery, so the files found last come first and the starting
 * file comes last.
 */
using System;
using System.Xml;
using System.Collections;

namespace alba.core
{
	/// <summary>
	/// Summary description for IncludeResolver.
	/// </summary>
	public class IncludeResolver
	{
		System.Collections.ArrayList list = new System.Collections.ArrayList();
		int i;
		public string[] GetIncludes(string filename)
		{
			string flname = System.IO.Path.GetFileName(filename);
			list.Add(filename);
			ResolveIncludes(flname);
			string[] retval = new string[list.Count];

			// Fills the array from the end; e.g. a list of main, a, b gives the array b, a, main.
			i = list.Count - 1;
			foreach(string vals in list)
			{
				retval[i] = vals;
				i --;
			}
			return retval;
		}
		private void AddFileToList(string filename)
		{
			list.Add(filename);
			
		}

		/// <summary>
		/// Compares bare file names only, so two includes with the same name in different folders
		/// count as one file.
		/// </summary>
		private bool Listed(string filename)
		{
			foreach(string listed in list)
				if(System.IO.Path.GetFileName(listed) == filename)
					return true;
			return false;
		}

		private void ResolveIncludes(string filename)
		{
			try
			{
                // A file already in the list is not read again, so a file that includes itself,
                // directly or through others, is read once.
                XmlDocument xdoc = AlbaZipLib.GetXml(filename);
                XmlNodeList includesList = xdoc.SelectNodes("./taskrunner/includes/file");
                foreach (XmlNode node in includesList)
                {
                    string fullname = node.Attributes.GetNamedItem("name").Value.ToString();
                    string fname = System.IO.Path.GetFileName(fullname);
                    if (Listed(fname))
                        continue;
                    AddFileToList(fname);
                    ResolveIncludes(fname);
                }
			}
			catch(System.Exception e)
			{
				throw new System.ApplicationException("Could not load the file " + filename, e);
			}
		}
	}
}
