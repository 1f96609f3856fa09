/*
 * Adds localhost to the Internet Explorer zone map for the local machine, setting http to zone 2,
 * the Trusted Sites zone. The write opens or creates the key under HKEY_LOCAL_MACHINE. A registry
 * failure is rethrown unless the throwexception parameter disables that, in which case only its
 * message is logged.
 */
using System;
using System.Security.Principal;
using System.Security.Permissions;
using Microsoft.Win32;

using alba.core;
using Framework.Utilities;
using Framework.Utilities.Logging;

namespace vida.install.utilities{
    public class VidaSecurity : ITask    {


        public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters){
          bool throwException = true;
          string throwExceptionText = PropertyHelper.GetParameterValue(parameters, "throwexception",false);
          // Only the exact text "false" turns off rethrowing. "False" or any other value keeps it
          // on.
          if(throwExceptionText == "false"){
            throwException = false;
          }
          TrustedSites(throwException);
        }
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public void TrustedSites(bool throwException) {
            string key = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\localhost";
            try {
                // CreateSubKey opens the key if it already exists. The using block closes the key
                // after the value is written.
                using (RegistryKey siteKey = Registry.LocalMachine.CreateSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
                    siteKey.SetValue("http", 2);
                }

            } catch (Exception ex) {
                if (throwException)
                    throw ex;
                else {
                    DefaultLogger.WriteError(ex.Message);
                }
            }
        }

    }

}
