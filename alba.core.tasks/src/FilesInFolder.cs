using System.Collections;
using System.IO;
using System.ServiceProcess;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task store how many files exists which match search criter
	/// Example on how to use task FilesInFolder:
	/// This task count how many files with extension .txt that is in directory c:\temp\xyz
	/// The result is stored in global property with name my_global_property_name
	/// 
	/// <tasks>
	///   <FilesInFolder dir="c:\temp\xyz" searchstring="*.txt"  include.sub.directory="true" output.value="my_global_property_name" />
	/// <tasks>
	/// </summary>
	public class FilesInFolder : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			// Set only when the folder exists and at least one file matches, so a missing folder
			// and an empty folder both report "false".
			bool fileExist = false;
			string dir = parameters["dir"].ToString();
			string searchString = parameters["searchstring"].ToString();

			// Only the exact lowercase strings "true" and "yes" turn on the recursive search;
			// anything else, including "True", falls back to false.
			bool includeSubDir = StringToBool(PropertyHelper.GetParameterValue(parameters, "include.sub.directory", false), false);
            // The count goes to its own property, named "no.files.in.folder" unless
            // output.no.files names another one.
            string outputNoFiles = PropertyHelper.GetParameterValue(parameters, "output.no.files", "no.files.in.folder");
			string outputValue = PropertyHelper.GetParameterValue(parameters, "output.value", "");
			int numberOfFiles = 0;
			if (Directory.Exists(dir))
			{
				if (includeSubDir)
				{
					// AllDirectories walks every subfolder, so a deep tree makes this call slow
					// and one unreadable subfolder throws here.
					numberOfFiles = Directory.GetFiles(dir, searchString, SearchOption.AllDirectories).Length;
				}
				else
				{
					numberOfFiles = Directory.GetFiles(dir, searchString).Length;
				}
				if (numberOfFiles > 0)
				{
					fileExist = true;
				}
			}
            // Both properties are always written, even when the folder is missing, so later tasks
            // can read them without checking first.
            if (fileExist)
            {
                GlobalProperties.AddProperty(outputValue, "true");
            }
            else
            {
                GlobalProperties.AddProperty(outputValue, "false");
            }
            GlobalProperties.AddProperty(outputNoFiles, numberOfFiles.ToString());
		}

		/// <summary>
		/// Matching is case sensitive and has no false branch; every other value returns the
		/// default.
		/// </summary>
		private bool StringToBool(string val, bool Default)
		{
			switch (val)
			{
                case "true": return true;
				case "yes": return true;
				default: return Default;
			}
		}
    
	}
}
