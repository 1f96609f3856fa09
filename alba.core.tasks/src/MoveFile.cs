using System;
using System.Collections;
using System.IO;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to move an existing file to a new location. 
	/// 
	/// Example on how the task cant be used in an xml file.
	/// <tasks>
	///   <MoveFile source="c:\temp\DotNetInstaller.exe" destination="c:\temp2\DotNetInstaller.exe">
	/// 
	///   <MoveFile source="c:\temp\DotNetInstaller.exe" destination="c:\temp2\DotNetInstaller.exe" overwrite="false">
	///   If overwrite we default to true and destination file always will be overwritten
	/// 
	///   <MoveFile source="c:\temp\DotNetInstaller.exe" destination="c:\temp2\DotNetInstaller.exe" throwOnFileNotFound="false">
	///   If throwOnFileNotFound is true then exception will be thrown if file source file name do not exists. Default value for throwOnFileNotFound is true
	///		  
	/// <tasks>
	/// </summary>
	public class MoveFile : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{			
			bool throwFileNotFound = false;
			bool overwrite = false;
			string source = parameters["source"].ToString();
			string destination = parameters["destination"].ToString();
			// Overwriting is the default; only the exact string "true" enables it, so any other
			// value disables it.
			string overwriteText = PropertyHelper.GetParameterValue(parameters, "overwrite", "true");
			if (overwriteText == "true")
			{
				overwrite = true;
			}
			string throwFileNameNotFoundText = PropertyHelper.GetParameterValue(parameters, "throwOnFileNotFound", "true");
			// Only the exact string "true" throws; anything else, such as "True", only logs a
			// warning and returns.
			if (throwFileNameNotFoundText == "true")
			{
				throwFileNotFound = true;
			}
			
			if (!File.Exists(source))
			{
				if(throwFileNotFound)
				{
					throw new ApplicationException("Could not find file to move:" + source);
				}
				else
				{
                    DefaultLogger.WriteWarning("The file to move does not exist! " + source );
					return;
				}
				
			}

            try
            {
			    FileSystemHelper.MoveFile(source, destination, overwrite);
            }
            catch (System.SystemException systemException)
            {
                // Not possible to move file since another process has lock for file 
                
                // If parameters skipunlock is specfied, then it is not allowed to 
                // try to release lock to destination file. Just throw original exception
                if (parameters["skipunlock"] != null)
                    throw new ApplicationException("Destination file seems to be locked by another process, but not allowed to try to unlock destination file: " + destination);

                // Not possible to move file since another process has lock for file 
                FileSystemHelper.TerminateLockForFile(destination);

                // Try to move again. Exception will be thrown if this does not work
                FileSystemHelper.MoveFile(source, destination, overwrite);
            }

		}
	}
	
}
