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
			string archive = PropertyHelper.GetParameterValue(parameters, "filename");
			string file = PropertyHelper.GetParameterValue(parameters, "file.fullpath");
			// Checked first, so a missing file leaves no empty archive behind.
			if (!System.IO.File.Exists(file))
			{
				throw new System.ApplicationException("The file " + file + " does not exist!");
			}
			// An existing archive is updated; a missing one is created.
			ZipFile zip = System.IO.File.Exists(archive) ? new ZipFile(archive) : ZipFile.Create(archive);
			try
			{
				zip.BeginUpdate();
				zip.Add(file, System.IO.Path.GetFileName(file));
				zip.CommitUpdate();
			}
			finally
			{
				zip.Close();
			}
			DefaultLogger.WriteInformation("Added " + file + " to " + archive);
		}

	}
	
}
