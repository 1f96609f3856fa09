/*
 * Replaces text in a file by passing the filename, original and replacement parameters to
 * FileSystemHelper.ReplaceInFile.
 */
using Framework.Utilities.Logging;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
    /// <summary>
    /// Simple string replacement in text file
    /// </summary>
    public class ReplaceInFile : ITask
    {
        public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters)
        {
            // A missing key makes ToString throw a NullReferenceException before any file work.
            string theFile = parameters["filename"].ToString();
            string originalText = parameters["original"].ToString();
            string replacement = parameters["replacement"].ToString();

            FileSystemHelper.ReplaceInFile(theFile, originalText, replacement);
        }
    }
}
