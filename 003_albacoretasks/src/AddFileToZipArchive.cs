using System.Collections;
using System.ComponentModel;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using Framework.Utilities.Logging;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is a tasks to add a specific file to a specific zip archive
	/// </summary>
	public class AddFileToZipArchive : ITask
	{

		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			

		}

	}
	
}
