/*
 * Deletes a directory recursively. If deletion throws a SystemException, it tries to release locks
 * on the directory's files and deletes once more, unless the caller set skipunlock.
 */
using System;

using Framework.Utilities.Logging;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
    /// <summary>
    /// Deletes a directory
    /// </summary>
    public class DeleteDirectory : ITask
    {
        public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters)
        {

            string directory = string.Empty;
            directory = PropertyHelper.GetParameterValue(parameters, "directory", false);
            // An empty value under "directory" falls back to the "dir" key.
            if (directory.Equals(string.Empty))
            {
                directory = PropertyHelper.GetParameterValue(parameters, "dir", true);
            }

            try
            {
                // delete directory
                FileSystemHelper.DeleteDirectory(directory, true);
            }
            catch (System.SystemException)
            {
                // Presence alone counts: any non-null skipunlock value, even "false", turns the
                // failure into an ApplicationException instead of an unlock attempt.
                if (parameters["skipunlock"] != null)
                {
                    throw new System.ApplicationException("File in directory seems to be locked by another process, but not allowed to try to unlock files: " + directory);
                }


                DefaultLogger.WriteWarning("Try to unlock directory that is being used by another process, file: " + directory);

                // kill all processes withb handle locked to file
                string[] filesInDir = System.IO.Directory.GetFiles(directory);
                // Only top-level files are listed. The directory's own lock is released once per
                // file, so a directory with no top-level files gets no lock termination before the
                // retry.
                foreach (string currentFile in filesInDir)
                {
                    FileSystemHelper.TerminateLockForFile(currentFile);
                    FileSystemHelper.TerminateLockForFile(directory);
                }

                // redo command
                FileSystemHelper.DeleteDirectory(directory, true);
            }
        }
    }

}
