/*
 * Builds a ShellShortcut from special.folder.name and link.name, sets its icon path from
 * icon.fullpath and saves it, passing any exception on to the caller.
 */
using System;
using System.Collections;
using ShellLinks ;

namespace alba.core.tasks 
{
	/// <summary>
	/// Summary description for RefreshShortcut.
	/// </summary>
	public class RefreshShortcut : ITask 
	{
		public void Start( Hashtable properties,
						   Hashtable parameters ) 
		{
			try
			{
				// Unlike the two reads below, this one supplies an empty string when the parameter
				// is absent.
				string special_folder_name = PropertyHelper.GetParameterValue( parameters, "special.folder.name", string.Empty ) ;
				string link_name           = PropertyHelper.GetParameterValue( parameters, "link.name", true ) ;
				string icon_path           = PropertyHelper.GetParameterValue( parameters, "icon.fullpath", true ) ;
				ShellLinks.ShellShortcut RefreshShortcut = new ShellLinks.ShellShortcut( special_folder_name, link_name ) ;
				RefreshShortcut.IconPath = icon_path ;
				RefreshShortcut.Save() ;
			}
			catch(Exception ex)
			{
				throw ex ;
			}
		}
	}
}
