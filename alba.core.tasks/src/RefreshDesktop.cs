using System.Collections;
using Framework.Utilities;

namespace alba.core.tasks
{
	/// <summary>
	/// Summary description for RefreshDesktop.
	/// </summary>
	public class RefreshDesktop : ITask
	{
		/// <summary>
		/// Ignores both tables and only asks the shell to refresh the desktop.
		/// </summary>
		public void Start( Hashtable properties,
						   Hashtable parameters ) 
		{
			ShellFolders.RefreshDesktop();
		}
	}
}
