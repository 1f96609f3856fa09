/*
 * Writes 0 to the AutoRestartShell value under the local machine Winlogon key; neither Hashtable
 * is read.
 */
using System.Collections; 
using Microsoft.Win32;

namespace alba.core.tasks
{
	/// <summary>
	/// Summary description for DisableAutoRestartShell.
	/// </summary>
	public class DisableAutoRestartShell  : ITask 
	{
		public void Start( Hashtable properties,
						   Hashtable parameters ) 
		{
			RegistryKey BaseKey = Registry.LocalMachine ;
			// Opening with true makes the key writable, which the SetValue call below needs.
			BaseKey = BaseKey.OpenSubKey( @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon",true ) ;
			BaseKey.SetValue( "AutoRestartShell",0 ) ;
			BaseKey.Close() ;
		}
	}
}
