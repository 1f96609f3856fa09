using System;
using System.IO;
using System.Collections;
using ShellLinks ;
using Framework.Utilities ;
using Framework.Utilities.FileSystem ;

namespace alba.core.tasks 
{
	
	/// <summary>
	/// Copyshortcut: copy a shortcut to a target directory.
	/// </summary>
	public class CopyShortcut  : ITask 
	{
		/// <summary>
		/// Copies link.name from the root of each listed special folder into target.directory,
		/// overwriting any existing file. Only the part of each folder entry before the first
		/// backslash is used, so "Desktop\Sub" copies from the Desktop.
		/// </summary>
		public void Start( Hashtable properties,
						   Hashtable parameters ) 
		{
			string fullpath ;
			string spath = string.Empty ; 
			string folders = PropertyHelper.GetParameterValue( parameters, "folders", "Desktop" ) ;
			string special_folder_name = PropertyHelper.GetParameterValue( parameters, "special.folder.name", string.Empty ) ;
			string sub_folder_name     = PropertyHelper.GetParameterValue( parameters, "sub.folder.name", string.Empty ) ;
			string target_directory    = PropertyHelper.GetParameterValue( parameters, "target.directory" );
			string link_name           = PropertyHelper.GetParameterValue( parameters, "link.name", true ) ;

			string[] lfolders = folders.Split( ",".ToCharArray() ) ;

			// The check is case sensitive, so "a.LNK" becomes "a.LNK.lnk".
			if( link_name.EndsWith( ".lnk" ) == false )
				link_name += ".lnk" ;

			foreach(string folder in lfolders)
			{
				// The target is the same for every folder, so with several folders the last one's
				// copy is what remains.
				fullpath       = System.IO.Path.Combine( target_directory, link_name ) ;
				string[] f     = folder.Split( '\\' ) ;
				spath          = helper.GetSpecialFolderPath( f[0] ) ;
				
				FileSystemHelper.CopyFile(System.IO.Path.Combine( spath, link_name ) ,fullpath, true );
			}
		}
	}

	/// <summary>
	/// CreateDesktopShortcut task. Create both new desktop folders and shortcuts
	/// </summary>
	/// <example> 
	///		Sample:
	///	
	///		Example 1: 
	///		This sample create a subfolder called 'Subdir' on the desktop
	///		<code>
	///			<![CDATA[
	///				<createdesktopshortcut folders="Desktop\Subdir"/>
	///			]]>		
	///		</code>
	///		
	///		Example 2: 
	///		This sample create a number of subfolders on the desktop, each per Common Application Data folder
	///		<code>
	///			<![CDATA[
	///				<createdesktopshortcut folders="Desktop\Subdir,CommonApplicationData,CommonApplicationData\Application" />
	///			]]>	
	///		</code>
	///	
	///		Example 3: 
	///		Omitting the folders attribute, will re-direct the shortcut to the desktop
	///		<code>
	///			<![CDATA[
	///					<createdesktopshortcut target.path="$\Framework\desktop.ini" link.name="Different Stuff on the desktop" 
	///					icon.fullpath="shell32.dll, 52"/>
	///			]]>	
	///		</code>
	///		
	///		Example 4: 
	///		The samples below include the arguments attribute. The shortcut will launch the application 
	///		with a list of commandline arguments
	///		<code>
	///			<![CDATA[
	///				<createdesktopshortcut folders="Desktop\Subdir,CommonApplicationData,CommonApplicationData\Application" target.path="$\Framework\toolbar.ini" 
	///				link.name="Different Stuff on the desktop" icon.fullpath="shell32.dll, 52" arguments="/q  DESKTOPFILES=1 
	///				/notepad INSTALLDIR=&quot;C:\Program Files\Web Applications&quot;\n"/>
	///			]]>	
	///		</code>
	///	
	///		Example 5: 
	///		The sample below includes the workingdirectory attribute. The workingdirectory is the directory in which a 
	///		shortcut's target will be launched. If workingdirectory is not specified, the directory used will be the 
	///		directory where the task is to be placed.
	///		<code>
	///			<![CDATA[
	///				<createdesktopshortcut target.path="$\Framework\psshutdown.exe" workingdirectory="$\Framework" link.name="Shut down" 
	///				arguments="-t 30 -f -c -m task.title" />
	///			]]>	
	///		</code>
	///		
	///		Example 6: 
	///		The sample below create a hidden  file called desktop.ini. The file contains relative information about the 
	///		shortcut, like icon, arguments, etc. If special.folder(x) is not send in, the file will not be marked as hidden.
	///		<code>
	///		<![CDATA[
	///				<CreateDesktopShortcut target.path="$\Framework\desktop.ini" link.name="Different Stuff on the desktop" 
	///				icon.fullpath="shell32.dll, 52" 
	///				arguments="/q  DESKTOPFILES=1 /notepad INSTALLDIR=&quot;C:\Program Files\Web Applications&quot;\n"/>
	///		]]>	
	///		</code>
	///	</example>
	///	
	public class CreateDesktopShortcut : ITask 
	{
		/// <summary>
		/// Creates each listed folder if it is missing, then creates or updates the shortcut in it.
		/// Entries are split on commas with no trimming.
		/// </summary>
		public void Start( Hashtable properties,
						   Hashtable parameters ) 
		{
			string entry_backup = string.Empty ;
			string spath		= string.Empty ;
			string folders      = PropertyHelper.GetParameterValue( parameters, "folders", "Desktop" ) ;
			string target_path  = PropertyHelper.GetParameterValue( parameters, "target.path", true ) ;
			string arguments    = PropertyHelper.GetParameterValue( parameters, "arguments", string.Empty ) ;
			string link_name    = PropertyHelper.GetParameterValue( parameters, "link.name", true ) ;
			string icon_path    = PropertyHelper.GetParameterValue( parameters, "icon.fullpath", string.Empty ) ;
			string workingdirectory        = PropertyHelper.GetParameterValue( parameters, "workingdirectory", string.Empty ) ;
			string[] lfolders   = folders.Split( ",".ToCharArray() ) ;

			// Folder entries may be "SpecialFolder\sub\path". ConvertToPath turns each one into a
			// full path before it is created.
			foreach(string folder in lfolders)
			{
				spath = helper.ConvertToPath( folder ) ;
			
				if( Directory.Exists(spath) == false )
				{
					Framework.Utilities.Logging.DefaultLogger.WriteInformation("Create directory " + spath) ;   
					Directory.CreateDirectory( spath );
				}		

				Link.Update( spath, target_path, link_name, true, icon_path, arguments, workingdirectory );
			}
		}
	}

	/// <summary>
	/// Helper ShortCut class. Retrieve the TargetAguments from a shortcut file in a directory sent in.
	/// </summary>
	/// <example>
	///		Sample: 
	///		Retrieve the arguments from a shortcut on the desktop and save the value in the global property variable 'shortcut.argument'
	///		<code>
	///			<![CDATA[
	///				<gettargetarguments directory="$/$" filename="Command Prompt.lnk" output="shortcut.argument" />
	///			]]>  
	///		</code>
	///	</example>
	public class GetTargetArguments : ITask 
	{
		/// <summary>
		/// Reads the arguments of a shortcut into the global property named by output. When
		/// throwException is "false", errors are only logged and the property is set to an empty
		/// string.
		/// </summary>
		public void Start( Hashtable properties,
						   Hashtable parameters ) 
		{
			bool throw_exception = true ;
			string TargetArguments = string.Empty ;
			string spath = PropertyHelper.GetParameterValue( parameters, "directory" ); 
			spath = helper.GetSpecialFolderPath( spath );
				   
			string filename = PropertyHelper.GetParameterValue( parameters, "filename" ); 
			string output   = PropertyHelper.GetParameterValue( parameters, "output" ) ;
			string throw_ex = PropertyHelper.GetParameterValue( parameters, "throwException", "true" ) ;
			// Any value other than the exact lowercase "false" keeps exceptions on.
			if( throw_ex == "false" )
				throw_exception = false ;

			try 
			{
				TargetArguments = Link.GetTargetArguments( spath, filename ) ;
			}
			catch(FileNotFoundException)
			{
				if( throw_exception == false )
					Framework.Utilities.Logging.DefaultLogger.WriteInformation( "The file " + System.IO.Path.Combine( spath, filename ) + " was not found!" );
				else 
					throw;
			}
			catch(Exception ex)
			{
				if( throw_exception == false )
					Framework.Utilities.Logging.DefaultLogger.WriteDebug( "An exception occured while executing task GetTargetArguments:" + ex.ToString() );
				else 
					throw;
			}

			// Runs only when no exception escaped, so a suppressed failure stores an empty string.
			GlobalProperties.AddProperty( output, TargetArguments ) ;
		}
	}

	/// <summary>
	/// UpdateShortcut: Update the targetarguments for an existing linkfile
	/// </summary>
	/// <example>
	///		Sample: 
	///		Update the linkfile 'Command Prompt.lnk' located at the Desktop, to have a new target argument string
	///		<code>
	///			<![CDATA[
	///				<updateshortcut folders="Desktop" filename="Command Prompt.lnk" arguments="/q  DESKTOPFILES=1 /notepad INSTALLDIR=&quot;C:\Program Files\Web Applications&quot;\n" />
	///			]]> 
	///		</code>
	///	</example>
	///	
	public class UpdateShortcut : ITask 
	{
		/// <summary>
		/// Replaces the arguments of filename in every listed folder. A folder where the file is
		/// missing throws and stops the folders after it.
		/// </summary>
		public void Start( Hashtable properties,
						   Hashtable parameters ) 
		{
			string folders    = PropertyHelper.GetParameterValue( parameters, "folders", "Desktop" ) ;
			string filename   = PropertyHelper.GetParameterValue( parameters, "filename" ); ;
			string arguments  = PropertyHelper.GetParameterValue( parameters, "arguments" ); 
			string spath	  = string.Empty ;
			string[] lfolders = folders.Split( ",".ToCharArray() ) ;

			foreach(string folder in lfolders)
			{
				spath  = helper.ConvertToPath( folder );
				Link.UpdateArguments( spath, filename, arguments );
				Framework.Utilities.Logging.DefaultLogger.WriteInformation( "The target args for " + System.IO.Path.Combine( spath, filename ) + " is updated to " + arguments );
			}
		}
	}

	/// <summary>
	/// Delete shortcut has the following format:
	/// 
	///		<deleteshortcut folders="Desktop\subdir1, CommonApplicationData" special.folder.name="CommonApplicationData" sub.folder.name="subdir88" link.name="hej.lnk" />
	///			
	/// Meaning: Delete all shortcuts which are located in the following locations:
	/// 
	///		Desktop\subdir1
	///		AllUsersStartMenu\subdir88
	///		xxx\yyy\folders\Common Application Data (this dir exists in Win98/Winnt/2000/Whistler)
	///			
	/// All specidif folders are presented here (Win95/Win98/WinNT/Whistler):
	/// <List type="bullet">
	///		<item>
	///			<description>CommonDesktopDirectory</description>
	///		</item>
	///		<item>
	///			<description>CommonStartMenu</description>
	///		</item>
	///		<item>
	///			<description>CommonPrograms</description>
	///		</item>
	///		<item>
	///			<description>CommonStartup</description>
	///		</item>
	///		<item>
	///			<description>CommonFavorites</description>
	///		</item>
	///		<item>
	///			<description>CommonApplicationData</description>
	///		</item>
	///		<item>
	///			<description>CommonTemplates</description>
	///		</item>
	///		<item>
	///			<description>AllUsersDesktop</description>
	///		</item>
	///		<item>
	///			<description>AllUsersStartMenu</description>
	///		</item>
	///		<item>
	///			<description>AllUsersPrograms</description>
	///		</item>
	///		<item>
	///			<description>AllUsersStartup</description>
	///		</item>
	///		<item>
	///			<description>AllUsersFavorites</description>
	///		</item>
	///		<item>
	///			<description>AllUsersApplicationData</description>
	///		</item>
	///		<item>
	///			<description>MyDocuments</description>
	///		</item>
	///		<item>
	///			<description>Personal</description>
	///		</item>
	///		<item>
	///			<description>Template</description>
	///		</item>
	///		<item>
	///			<description>System</description>
	///		</item>
	///		<item>
	///			<description>SystemX86</description>
	///		</item>
	///		<item>
	///			<description>ProgramFiles</description>
	///		</item>
	///		<item>
	///			<description>ProgramFilesX86</description>
	///		</item>
	///		<item>
	///			<description>StartMenu</description>
	///		</item>
	///		<item>
	///			<description>QuickLaunch</description>
	///		</item>
	///		<item>
	///			<description>ProgramData</description>
	///		</item>
	///	</List>
	/// </summary>
	/// <example>
	///		Sample: 
	///		Delete a directory at the Desktop, do not delete any shortcuts
	///		<code>
	///			<![CDATA[
	///				<deleteshortcut folders="Desktop\subdir1" special.folder.name="Desktop" sub.folder.name="subdir1" link.name=""/>
	///			]]>
	///		</code>
	///		Delete a shortcut called 'Readme.txt.lnk' from the Desktop
	///		<code>
	///			<![CDATA[
	///				<deleteshortcut folders="Desktop\" special.folder.name="Desktop" sub.folder.name="" link.name="Readme.txt"/> 
	///			]]>
	///		</code>
	///		Delete a directory in the Common Application Data folder, do not delete any shortcuts
	///		<code>
	///			<![CDATA[
	///				<deleteshortcut folders="CommonApplicationData\Sample Vendor" special.folder.name="CommonApplicationData" 
	///				sub.folder.name="Sample Vendor" link.name="" />
	///			]]>
	///		</code>
	///	</example>
	public class DeleteShortcut : ITask 
	{
		/// <summary>
		/// Deletes link.name + ".lnk" from each listed folder, or, when link.name is empty, deletes
		/// the folder itself. A missing target only logs a warning.
		/// </summary>
		public void Start( Hashtable properties,
						   Hashtable parameters ) 
		{
			string path2delete = string.Empty ;
			string path4folder = string.Empty ;
			string folders      = PropertyHelper.GetParameterValue( parameters, "folders", "Desktop" ) ;
			string[] lfolders   = folders.Split( ",".ToCharArray() ) ;
			string special_file = PropertyHelper.GetParameterValue( parameters, "special.folder.name", "Desktop" ) ;
			string sub_folder   = PropertyHelper.GetParameterValue( parameters, "sub.folder.name", string.Empty ) ;
			special_file        = helper.GetSpecialFolderPath( special_file );
			string link_name    = PropertyHelper.GetParameterValue( parameters, "link.name", string.Empty ) ;
			// This combined path is not read again below. Each folder's subpath is appended to
			// sub_folder, which each entry resets to sub.folder.name.
			special_file        = Path.Combine( special_file, sub_folder ) ;
								  
			foreach(string folder in lfolders)
			{
				path4folder    = string.Empty ;
				sub_folder     = PropertyHelper.GetParameterValue( parameters, "sub.folder.name", string.Empty ) ;
				// The subpath goes below sub.folder.name, so "x" with "A\b" gives "x\b\".
				if( sub_folder.Length > 0 && !sub_folder.EndsWith( "\\" ) )
					sub_folder += "\\" ;
				// "Desktop\subdir1" gives f = {"Desktop","subdir1"}. Element 0 names the special
				// folder and the rest form the subpath.
				string[] f     = folder.Split( '\\' ) ;
				
				path4folder    = Framework.Utilities.helper.GetSpecialFolderPath( f[0] ) ;
 
				for(int i=1;i<=f.GetUpperBound(0);i++)
				{
					// Each entry starts again from sub.folder.name, so "A\b" then "C\d" append
					// "b\" and then "d\" to it. A trailing empty segment, as in "Desktop\", adds a
					// lone "\".
					sub_folder += f[i] + "\\";
				}

				if( sub_folder.Length > 0 ) 
					path4folder = Path.Combine( path4folder, sub_folder ) ;
				
				if( link_name.Length > 0 )
				{
					// ".lnk" is always appended, so link.name must be given without the extension,
					// for example "Readme.txt" becomes "Readme.txt.lnk".
					path2delete = Path.Combine( path4folder, link_name + ".lnk" ) ;
					if( System.IO.File.Exists( path2delete ) == true )
					{
						FileSystemHelper.DeleteFile( path2delete );
						Framework.Utilities.Logging.DefaultLogger.WriteInformation( path2delete + " successfully removed from the system!"  );
					}
					else
						Framework.Utilities.Logging.DefaultLogger.WriteWarning( path2delete + " was not found!" );
				}
				else
				{
					if( System.IO.Directory.Exists(path4folder) == true )
					{ 
                        FileSystemHelper.DeleteDirectory(path4folder, false);
						Framework.Utilities.Logging.DefaultLogger.WriteInformation( "Folder " + path4folder + " was successfully removed!" );
					}
					else
						Framework.Utilities.Logging.DefaultLogger.WriteWarning( "Folder " + path4folder + " was not found!" );
				}
			}
		}
	}

	/// <summary>
	/// Summary description for DeleteDesktopProgramFolder.
	/// </summary>
	public class DeleteDesktopProgramFolder : ITask 
	{
		/// <summary>
		/// Recursively deletes folder.name under the current user's Programs folder. This throws if
		/// the parameter is missing or the folder does not exist.
		/// </summary>
		public void Start( Hashtable properties,
						   Hashtable parameters ) 
		{
			// The folder is removed from the start menu's Programs folder
			Environment.SpecialFolder folder = Environment.SpecialFolder.Programs ;
			string folder_name = parameters[ "folder.name" ].ToString() ;
			string full_folder_path = System.IO.Path.Combine( helper.GetSpecialFolderPath( folder.ToString() ), folder_name );  
			Directory.Delete( full_folder_path, true );  
		}
	}
}
