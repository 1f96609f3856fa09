using System;
using System.Collections;
using System.IO;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
    /// <summary>
    /// This task is used to rename a file.
    /// </summary>
    public class RenameFile : ITask
    {
        /// <summary>
        /// Start execution of a task. All tasks must implement this method.
        /// </summary>
        /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
        /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
        public void Start(Hashtable properties, Hashtable parameters)
        {
            string dir = parameters["directory"].ToString();
            string filename1 = parameters["filename1"].ToString();
            string filename2 = parameters["filename2"].ToString();

            try
            {
                // Both names are joined to the same folder, so this renames the file in place and
                // cannot move it elsewhere.
                File.Move(Path.Combine(dir, filename1), Path.Combine(dir, filename2));
            }
            catch (System.SystemException systemException)
            {
                // Not possible to move file since another process has lock for file 

                // If parameters skipunlock is specfied, then it is not allowed to 
                // try to release lock to destination file. Just throw original exception
                if (parameters["skipunlock"] != null)
                    throw new ApplicationException("Rename destination file seems to be locked by another process, but not allowed to try to unlock destination file: " + Path.Combine(dir, filename2));

                // Log to levent that it is not possible to rename file because file has lock
                DefaultLogger.WriteWarning("Try to unlock file that is being used by another process, file: " + Path.Combine(dir, filename2));

                // Terminate lock to destination file 
                FileSystemHelper.TerminateLockForFile(Path.Combine(dir, filename2));

                // Terminate lock to source file 
                FileSystemHelper.TerminateLockForFile(Path.Combine(dir, filename1));

                // Try to rename again
                File.Move(Path.Combine(dir, filename1), Path.Combine(dir, filename2));
            }

        }
    }

}
