using Microsoft.Win32 ;
using System;
using System.IO ;
using System.Collections;
using alba.core.tasks ;
using System.Security.Permissions ;
using Framework.Utilities.Logging ;

namespace alba.core.tasks
{
	/// <summary>
	/// RegistrySetLocalMachine.
	/// </summary>
	/// <example>
	///		Sample: Adding a registry entry specifying the key, the value name and data
	///		<code>
	///		<![CDATA[
	///		<registrysetlocalmachine subkey="SOFTWARE\Companyname\ProductName\Options" value.name="MASTER" value="SERVER\INSTANCE" />  
	///		]]>
	///		</code>
	///	</example>
	[SecurityPermission( SecurityAction.Demand, Flags=SecurityPermissionFlag.UnmanagedCode ) ]
	public class RegistrySetLocalMachine  : ITask 
	{
		/// <summary>
		/// Creates the HKLM subkey if needed and writes the value as a string. The throwException
		/// parameter is read but has no effect.
		/// </summary>
		public void Start( Hashtable properties, Hashtable parameters ) 
		{

			string			subkey;
			string			value_name;
			string			_value;
			string			_checkpath   ;
			
			subkey			= PropertyHelper.GetParameterValue( parameters, "subkey", true );
			value_name      = PropertyHelper.GetParameterValue( parameters, "value.name", true );
			_value          = PropertyHelper.GetParameterValue( parameters, "value", true ) ;
			string throwEx  = PropertyHelper.GetParameterValue( parameters, "throwException", "true" );
			_checkpath	    = PropertyHelper.GetParameterValue( parameters, "check.path", "false" );

			// With check.path "true", doubled backslashes collapse to single ones, for example
			// "a\\\\b" becomes "a\\b". The Replace is not repeated, so four backslashes become
			// two.
			if( _checkpath == "true" )
			{
				if( _value.IndexOf("\\\\") > -1 )
					_value = _value.Replace( "\\\\", "\\" );
			}

			// shows up under base key in registry
			using (RegistryKey HKLMSubKey    = Registry.LocalMachine.CreateSubKey(subkey))
			{
				// sets the value name and data
				HKLMSubKey.SetValue(value_name, _value);
			}
		}
	}

	/// <summary>
	/// RegistryRemoveLocalMachineValue.
	/// </summary>
	/// <example>
	///		Sample: Remove an existing keyvalue specified bu the key and the value name
	///		<code>
	///		<![CDATA[
	///		<registryremovelocalmachinevalue subkey="SOFTWARE\Companyname\ProductName\Options" value.name="MASTER" throwexception="false" /> 
	///		]]>
	///		</code>
	///	</example>
	[SecurityPermission(SecurityAction.Demand, Flags=SecurityPermissionFlag.UnmanagedCode)]
	public class RegistryRemoveLocalMachineValue : ITask 
	{
		/// <summary>
		/// Deletes one value under HKLM. Failures, including a missing key or value, are swallowed
		/// unless throwexception is exactly "true".
		/// </summary>
		public void Start( Hashtable properties, Hashtable parameters ) 
		{
			string subkey     = PropertyHelper.GetParameterValue( parameters, "subkey", true ) ;
			string value_name = PropertyHelper.GetParameterValue( parameters, "value.name", true ) ;
			string throwEx    = PropertyHelper.GetParameterValue( parameters, "throwexception", false ) ;

			try
			{
				using( RegistryKey HKLMSubKey = Registry.LocalMachine.OpenSubKey( subkey, RegistryKeyPermissionCheck.ReadWriteSubTree ) )
					HKLMSubKey.DeleteValue( value_name );
			}
			catch(Exception ex)
			{
				if( throwEx == "true" )
					throw ex ;
			}
		}
	}

	/// <summary>
	/// RegistryReadLocalMachine.
	/// </summary>
	/// <example>
	///		Sample: This sample retieve/read a value from the registry, specifying the key and value name, the value 
	///			    will be placed in the global property 'global.title'
	///		<code>
	///		<![CDATA[
	///		<registryreadlocalmachine subkey="SOFTWARE\Companyname\ProductName\Options" value.name="TITLE" return.value="global.title" throwexception="false" default.value="Simple Logger 2.0" /> 
	///		]]>
	///		</code>
	///	</example>
	public class RegistryReadLocalMachine : ITask 
	{
		/// <summary>
		/// Reads an HKLM string value into the property named by return.value. Because of the
		/// finally block, the property is written even when the read throws, holding default.value.
		/// </summary>
		public void Start( Hashtable properties, Hashtable parameters ) 
		{	
			bool		throwOnError	   = true ;
			RegistryKey HKLMSubKey = null ;
			string		subkey	   = PropertyHelper.GetParameterValue( parameters, "subkey", true );
			string		value_name = PropertyHelper.GetParameterValue( parameters, "value.name", true );
			string		ret_val    = PropertyHelper.GetParameterValue( parameters, "return.value", true );
			string		throwEx    = PropertyHelper.GetParameterValue( parameters, "throwException", "true" );
			string      default_value = PropertyHelper.GetParameterValue( parameters, "default.value", string.Empty );
			string		value	   = default_value ;
			
			if( throwEx == "false" )
				throwOnError = false ;

			try 
			{
				// An empty machine name opens the local machine's hive through the remote registry
				// API.
				using( RegistryKey rkey = RegistryKey.OpenRemoteBaseKey( RegistryHive.LocalMachine, "" ) )
				using( HKLMSubKey = rkey.OpenSubKey( subkey ) )
				{
					// A missing key or value causes a NullReferenceException here, which reaches
					// the catch block.
					value            = HKLMSubKey.GetValue( value_name ).ToString() ;
				}
			}
			catch
			{
				if( throwOnError )
					throw ;
			}
			finally
			{
				GlobalProperties.AddProperty( ret_val, value ) ;
			}
		}
	}

    /// <summary>
	/// RegAdd: adds a registry key through reg.exe, passing the given arguments.
	/// </summary>
	/// <example>
	///		Sample: This sample adds the value 'TITLE' under the given key
	///		<code>
	///		<![CDATA[
	///		<regadd key="HKLM\SOFTWARE\Companyname\ProductName\Options" arguments="/v TITLE /t REG_SZ /d &quot;Simple Logger 2.0&quot; /f" /> 
	///		]]>
	///		</code>
	///	</example>
    public class RegAdd : ITask
    {
        /// <summary>
        /// Runs "reg.exe add \"key\" arguments" through the CommandLine task, and the exit code is
        /// stored in the property regsvr32.exitcode.
        /// </summary>
        public void Start(Hashtable properties, Hashtable parameters)
        {
            string key = PropertyHelper.GetParameterValue(parameters, "key");
            string arguments = PropertyHelper.GetParameterValue(parameters, "arguments");

            ITask regTask = new CommandLine();

            string regExe = Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), @"System32\reg.exe");
            arguments = "add \"" + key + "\" " + arguments;

            // This changes the caller's parameters table in place. Add throws if filename or
            // exitcode.return.value is already present.
            parameters.Remove("arguments");
            parameters.Add("filename", regExe );
            parameters.Add("arguments", arguments);
            parameters.Add("exitcode.return.value", "regsvr32.exitcode");

            regTask.Start(properties, parameters);
        }
    }
}
