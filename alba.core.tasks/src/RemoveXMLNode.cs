/*
 * Removes the first markup tag containing a given text from a file. It reads the whole file into a
 * string, cuts from the nearest preceding "<" to the next ">", and writes the result back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Framework.Utilities.FileSystem;
using Framework.Utilities.Logging;

namespace alba.core.tasks
{
    /// <summary>
    /// Removes an xmlnode (starting at string) in a file
    /// </summary>
    public class RemoveXMLNode : ITask
    {
        public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters)
        {
            string theFile = parameters["filename"].ToString();
            string beginningOfNode = parameters["xmlnode"].ToString();

            try
            {
                DefaultLogger.WriteDebug("Removing node + '" + beginningOfNode + "' in file " + theFile);

                // read contents of the file
                StreamReader SourceReader = File.OpenText(theFile);
                string contents = SourceReader.ReadToEnd();
                SourceReader.Close();

                // find index of text to find
                int textFoundIndex = contents.IndexOf(beginningOfNode);
                if (textFoundIndex > -1)
                {
                    // find next < starting from before textFondIndex
                    int beginText = contents.LastIndexOf("<", textFoundIndex);
                    // Only the first occurrence is handled. For "<a><b/><c/></a>" and node "b",
                    // the match is at 4, beginText is 3 and endText is 6, so 4 characters are
                    // removed, leaving "<a><c/></a>". Only the tag itself goes, not an element's
                    // content or closing tag.
                    int endText = contents.IndexOf(">", textFoundIndex);
                    contents = contents.Remove(beginText, endText - beginText + 1);

                    // rewrite file also with rewritten text
                    StreamWriter SourceWriter = File.CreateText(theFile);
                    SourceWriter.Write(contents);
                    SourceWriter.Close();
                }
                else
                {
                    DefaultLogger.WriteWarning("Text to replace '" + beginningOfNode + "' does not exist in file " + theFile);
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as an ApplicationException with the original as inner
                // exception. This includes the ArgumentOutOfRangeException from Remove when no "<"
                // precedes the match.
                throw new ApplicationException("Could not remove node '" + beginningOfNode + "' in file " + theFile,ex);
            }


        }
    }
}
