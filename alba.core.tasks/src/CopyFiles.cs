using System;
using System.Collections;
using System.ComponentModel;
using System.IO;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to copy existing files to a new location. 
	/// This task uses normal file copy to do that and do not forcce it to be copied
	/// 
	/// Example on how the task cant be used in an xml file.
	/// The task will copy 2 files DotNetInstaller.xsd and DotNetInstaller.exe from directory c:\temp to directory c:\temp2
	/// 
	/// <tasks>
	///   <CopyFiles source.directory="c:\temp" destination.directory="c:\temp2" files="DotNetInstaller.xsd,DotNetInstaller.exe"/>
	/// <tasks>
	/// </summary>
	public class CopyFiles : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{			
			// A single FileCopy instance is reused for every file.
			ITask fileCopy = new FileCopy();
			string srcDir = parameters["source.directory"].ToString();
			string dstDir = parameters["destination.directory"].ToString();
			string files = parameters["files"].ToString();
			// Names are not trimmed, and the same name is joined to both folders, so files keep
			// their names.
			string[] fileArray = files.Split(",".ToCharArray());
			foreach(string file in fileArray)
				{
					string source, destination;
					source = Path.Combine(srcDir, file);
					destination = Path.Combine(dstDir, file);
					Hashtable copyParameters = new Hashtable();
					copyParameters.Add("src", source);
					copyParameters.Add("dst", destination);
					// FileCopy decides on overwriting; each file gets fresh parameters, so options
					// of this task are not passed on.
					fileCopy.Start(properties, copyParameters);
                    // Logged only after the copy, so a failed copy throws before this message is
                    // written.
                    DefaultLogger.WriteInformation("Copy " + source + " to " + destination);
					
				}
		}
	}
	
}
