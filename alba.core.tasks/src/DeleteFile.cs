/*
 * Deletes one file. When that throws a SystemException, it releases any lock on the file and
 * retries once, unless skipunlock is set.
 */
using System;

using Framework.Utilities.Logging;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
    /// <summary>
    /// Deletes a file
    /// </summary>
    public class DeleteFile : ITask
    {
        public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters)
        {
            string filename = PropertyHelper.GetParameterValue(parameters, "filename");


            // Only the first delete is guarded; an exception from the retry below reaches the
            // caller.
            try
            {
                // delete file
                FileSystemHelper.DeleteFile(filename);
            }
            catch (System.SystemException)
            {
                // Presence alone counts: any non-null skipunlock value makes a locked file an
                // ApplicationException instead of an unlock attempt.
                if (parameters["skipunlock"] != null)
                {
                    throw new System.ApplicationException("File seems to be locked by another process, but not allowed to try to unlock file: " + filename);
                }

                // kill all processes withb handle locked to file
                FileSystemHelper.TerminateLockForFile(filename);
                // redo command
                FileSystemHelper.DeleteFile(filename);
            }

        }




    }
}
