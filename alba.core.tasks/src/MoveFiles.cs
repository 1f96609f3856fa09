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
	/// This task is used to move existing files to a new location. 
	/// This task uses the MoveFile task.
	/// 
	/// Example on how the task cant be used in an xml file.
	/// The task will move 2 files DotNetInstaller.xsd and DotNetInstaller.exe from directory c:\temp to directory c:\temp2
	/// 
	/// <tasks>
	///   <MoveFiles source.directory="c:\temp" destination.directory="c:\temp2" files="DotNetInstaller.xsd,DotNetInstaller.exe"/>
	/// <tasks>
	/// </summary>
	public class MoveFiles : ITask
	{

		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{			
			ITask fileMove = new MoveFile();
			string srcDir = parameters["source.directory"].ToString();
			string dstDir = parameters["destination.directory"].ToString();
			string files = parameters["files"].ToString();
			// Entries are neither trimmed nor filtered, so an empty entry gives the folder path
			// itself as the file to move.
			string[] fileArray = files.Split(",".ToCharArray());
			foreach(string file in fileArray)
				{
					string source, destination;
					source = Path.Combine(srcDir, file);
					destination = Path.Combine(dstDir, file);
					// Only source and destination are passed on, so MoveFile uses its defaults:
					// overwrite and throw when the source is missing.
					Hashtable moveParameters = new Hashtable();
					moveParameters.Add("source", source);
					moveParameters.Add("destination", destination);
					fileMove.Start(properties, moveParameters);
					
				}
		}
	}
}
