/*
 * Writes 1 to the AutoRestartShell value under the local machine Winlogon key, the counterpart of
 * the task that writes 0; neither Hashtable is read.
 */
using System.Collections; 
using Microsoft.Win32;

namespace alba.core.tasks
{
	/// <summary>
	/// Summary description for EnableAutoRestartShell.
	/// </summary>
	public class EnableAutoRestartShell : ITask 
	{
		public void Start( Hashtable properties,
			Hashtable parameters ) 
		{
			RegistryKey BaseKey = Registry.LocalMachine ;
			BaseKey = BaseKey.OpenSubKey( @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon",true ) ;
			BaseKey.SetValue( "AutoRestartShell",1 ) ; 
			BaseKey.Close() ;
		}
	}
}
