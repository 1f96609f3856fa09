using System.Collections;
using System.IO;
using System.Security.AccessControl;
using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to set access control on folder to a user
	/// 
	/// Example on how the task cant be used in an xml file.
	/// The task will set control on the folder c:\temp\test to a user 
	///
	/// <tasks>
	///   <AccessControl	folder="c:\temp\test" user="myuser"/>
	/// <tasks>
	/// </summary>
	public class AccessControl : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			string folder = parameters["folder"].ToString();
			string user = parameters["user"].ToString();
			// Reads the current ACL first so the new rule is added to the existing entries rather
			// than replacing them.
			DirectorySecurity directorySecurity = Directory.GetAccessControl(folder);
			// Grants FullControl as an Allow rule; inheritance flags are left at their defaults,
			// so the rule covers only the folder itself.
			FileSystemAccessRule accessRule = new FileSystemAccessRule(user, FileSystemRights.FullControl, AccessControlType.Allow);
			directorySecurity.AddAccessRule(accessRule);
			// Nothing changes on disk until this call writes the modified ACL back.
			Directory.SetAccessControl(folder, directorySecurity);
		}
	}
	
}
