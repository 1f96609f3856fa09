using System;
using System.IO;

using Framework.Utilities.Logging;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
    /// <summary>
    /// This task is used to delete files from a directory.
    /// The filenames specified is a comma separated list with filenames.
    /// 
    /// Example on how the task cant be used in an xml file.
    /// The task will delete all files with extensions me.* and 123.exe in the directory c:\Temp.
    /// <tasks.xml>
    ///   <DeleteFiles directory="c:\temp" files="me.*,123.exe"/>
    /// </tasks.xml>
    /// </summary>
    public class DeleteFiles : ITask
    {
        /// <summary>
        /// Start execution of a task. All tasks must implement this method.
        /// </summary>
        /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
        /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
        public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters)
        {
            string directory = parameters["directory"].ToString();
            string files = parameters["files"].ToString();

            // Names are not trimmed; only a name that contains "*" goes through the pattern path.
            string[] filenames = files.Split(',');
            int wildcardAt;
            foreach (string filename in filenames)
            {
                // A "?" wildcard without "*" is sent to the single file branch, where it is taken
                // as a literal name.
                wildcardAt = filename.IndexOf("*");
                if (wildcardAt > -1)
                {
                    try
                    {
                        FileSystemHelper.DeleteFiles(directory, filename);
                    }
                    catch (System.SystemException systemException)
                    {
                        // Not possible to delete file since another process has lock for file 

                        // If parameters skipunlock is specfied, then it is not allowed to 
                        // try to release lock to destination file. Just throw original exception
                        if (parameters["skipunlock"] != null)
                            throw new ApplicationException("Files seems to be locked by another process, but not allowed to try to unlock files: " + filename);

                        // Log to levent that it is not possible to rename file because file has lock
                        DefaultLogger.WriteWarning("Try to unlock file that is being used by another process, file: " + filename);

                        DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                        if (directoryInfo.Exists)
                        {
                            // The same pattern is matched again here to find every file that may
                            // hold a lock.
                            foreach (FileInfo file in directoryInfo.GetFiles(filename))
                            {
                                string unlocker = "unlocker.exe";
                                // The named unlocker tool is passed for each matching file before
                                // the deletion is retried.
                                FileSystemHelper.TerminateLockForFile(unlocker, file.FullName, true);
                            }
                        }

                        // The retry is not caught, so a file that is still locked makes the task
                        // fail.
                        FileSystemHelper.DeleteFiles(directory, filename);

                    }
                    
                }
                else
                {
                    try
                    {
                        // What happens when the single file is missing is decided by
                        // FileSystemHelper.DeleteFile.
                        FileSystemHelper.DeleteFile(Path.Combine(directory, filename));
                    }
                    catch (System.SystemException systemException)
                    {
                        // Not possible to delete file since another process has lock for file 

                        // If parameters skipunlock is specfied, then it is not allowed to 
                        // try to release lock to destination file. Just throw original exception
                        if (parameters["skipunlock"] != null)
                            throw new ApplicationException("File seems to be locked by another process, but not allowed to try to unlock files: " + filename);

                        string unlocker = "unlocker.exe";
                        DefaultLogger.WriteWarning("Try to unlock file that is being used by another process, file: " + filename);
                        FileSystemHelper.TerminateLockForFile(unlocker, Path.Combine(directory, filename), true);

                        // The second attempt is not caught, so failure propagates to the caller.
                        FileSystemHelper.DeleteFile(Path.Combine(directory, filename));
                    }
                }  
            }
            
        }

    }
}
