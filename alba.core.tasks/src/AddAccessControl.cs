using System;
using System.IO;
using System.Collections;
using System.Security.AccessControl;
using Framework.Utilities.Logging ;

namespace alba.core.tasks 
{
	/// <summary>
	/// AddAccessControl: This task add rule to allow a user/group to have access to a directory
	/// </summary>
	/// <example>
	///		Sample: This sample set the access rights for the group 'XXX\Users' at directory D:\nant
	///		<code>
	///		<![CDATA[
	///		<addaccesscontrol fullpath="D:\nant" account="XXX\Users" accesscontroltype="Allow" filesystemrights="ReadAndExecute" inheritanceflags="ContainerInherit,ObjectInherit" propagationflags="None" /> 
	///		
	///		]]>  		
	///		</code>
	///	</example>
	public class AddAccessControl  : alba.core.ITask 
	{
		/// <summary>
		/// Empty and default constructor
		/// </summary>
		public AddAccessControl()
		{ }

		/// <summary>
		/// Reads the parameters, folds each comma-separated flag list into one combined value and
		/// adds a single access rule for the account on the directory. An entry that is not a
		/// defined name of its enum is skipped without any message.
		/// </summary>
		public void Start( Hashtable properties, Hashtable parameters ) 
		{
			int		 fsrcount		   = 0;
			InheritanceFlags inflags	   = InheritanceFlags.None;
			FileSystemRights filecontrol = 0;
			PropagationFlags prflags	   = PropagationFlags.None ;
			AccessControlType ctrltype	   = AccessControlType.Allow; 
			string fullpath				   = PropertyHelper.GetParameterValue(parameters, "fullpath");
			string account				   = PropertyHelper.GetParameterValue(parameters, "account");
			// Parts are not trimmed, so "ContainerInherit, ObjectInherit" yields " ObjectInherit",
			// which is not a defined name and is dropped.
			string[] filesystemrights       = PropertyHelper.GetParameterValue(parameters, "filesystemrights").Split(",".ToCharArray());
			string[] inheritanceflags		= PropertyHelper.GetParameterValue(parameters, "inheritanceflags").Split(",".ToCharArray());
			string[] propagationflags		= PropertyHelper.GetParameterValue(parameters, "propagationflags").Split(",".ToCharArray());
			string accesscontroltype      = PropertyHelper.GetParameterValue(parameters, "accesscontroltype");
			
			// Set AccessControlType
			ctrltype = (AccessControlType)Enum.Parse(typeof(System.Security.AccessControl.AccessControlType), accesscontroltype);

			// Add propagation flag, if more then one flags are send in
			foreach (string propagationflag in propagationflags)
			{
				if( Enum.IsDefined(typeof(PropagationFlags), propagationflag) != false )
				{
					PropagationFlags pflag = (PropagationFlags)Enum.Parse( typeof( PropagationFlags ), propagationflag );

					// The counter counts every part, including skipped ones, so if the first part
					// is invalid the next valid one is ORed into the starting value rather than
					// assigned. That is harmless only because the starting value is None.
					if( fsrcount == 0 )
						prflags = pflag;
					else
						prflags |= pflag;
				}
				fsrcount++;
			}

			fsrcount = 0;

			// Add all filesystemrights to one entry
			foreach (string filesystemright in filesystemrights)
			{
				if( Enum.IsDefined(typeof(FileSystemRights), filesystemright) != false )
				{
					FileSystemRights fileright = (FileSystemRights)Enum.Parse( typeof( FileSystemRights ), filesystemright );

					// If no part is a valid name, the rights stay 0 and a rule with no rights is
					// still added.
					if( fsrcount == 0 )
						filecontrol = fileright;
					else
						filecontrol |= fileright;
				}
				fsrcount++;
			}

			fsrcount = 0 ;

			// Add the inheriting flags to one entry
			foreach (string inheritright in inheritanceflags)
			{
				if( Enum.IsDefined(typeof(InheritanceFlags), inheritright) != false )
				{
					InheritanceFlags inright = (InheritanceFlags)Enum.Parse( typeof( InheritanceFlags ), inheritright );

					if( fsrcount == 0 )
						inflags = inright;
					else
						inflags |= inright;
				}
				fsrcount++;
			}

			// The flags from all three lists go into one rule, so every right in the list gets the
			// same inheritance and propagation.
			AddDirectorySecurity(fullpath, account, filecontrol, inflags, prflags, ctrltype);
		}

		/// <summary>
		/// Adds the rule to the rules already on the directory and writes the whole descriptor
		/// back. The change takes effect only at SetAccessControl.
		/// </summary>
		private void AddDirectorySecurity(string FileName, string Account, FileSystemRights Rights, InheritanceFlags Inheritance, PropagationFlags Propogation, AccessControlType ControlType)
		{
			// Create a new DirectoryInfo object.
			DirectoryInfo dInfo = new DirectoryInfo(FileName);
			
			// Get a DirectorySecurity object that represents the 
			// current security settings.
			DirectorySecurity dSecurity = dInfo.GetAccessControl();
			
			// Add the FileSystemAccessRule to the security settings. 
			dSecurity.AddAccessRule(new FileSystemAccessRule(Account, Rights, Inheritance, Propogation, ControlType));
				 
			// Set the new access settings.
			dInfo.SetAccessControl(dSecurity);
			string text_allow_deny;

			// Any control type other than Allow is logged as denied.
			if( ControlType == AccessControlType.Allow )
				text_allow_deny = "allowed";
			else
				text_allow_deny = "denied";

			// print task information to the screen
			DefaultLogger.WriteInformation("Access " + Rights.ToString() + " for account " + Account + " was " + text_allow_deny + " for " + FileName);
		}
	}

}
