using System.Collections;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
    /// <summary>
    /// This task is used to move a directory. This class used the MoveDirectory
    /// method on FileSystemHelper class.
    /// </summary>
    public class MoveDirectory : ITask
    {
        /// <summary>
        /// Start execution of a task. All tasks must implement this method.
        /// </summary>
        /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
        /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
        public void Start(Hashtable properties, Hashtable parameters)
        {
            string srcDir = parameters["src"].ToString();
            string dstDir = parameters["dst"].ToString();
            // Moving, overwriting and error handling depend entirely on
            // FileSystemHelper.MoveDirectory.
            FileSystemHelper.MoveDirectory(srcDir, dstDir);
         }
    }	
}
