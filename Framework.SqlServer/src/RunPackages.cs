/*
 * Runs a package file through the SSIS runtime when the path contains ".dtsx", and through the DTS
 * COM object otherwise. Before execution, each entry of DTSPackage.Parameters is copied into the
 * package's variables. SSIS failures are detected from the Execute result and from
 * MyEventListener, which throws on any error reported while loading. DTS failures are reported by
 * PackageEventsSink, which sets the static packageFailed flag; RunPackage resets that flag before
 * execution and checks it afterwards. Every exception leaving RunPackage is wrapped in an
 * ApplicationException that names the package.
 */
using System;

using System.Collections;

using System.Collections.Generic;



using System.IO;



using Microsoft.SqlServer.Dts.Runtime;

using DTS;

using System.Runtime.InteropServices;

using Framework.Utilities.Logging;



namespace Framework.SqlServer

{
    public class RunPackages

    {

        /// <summary>
        /// Static, so one flag serves every RunPackages instance; PackageEventsSink.OnError sets it
        /// to true, and the DTS branch of RunPackage resets and reads it.
        /// </summary>
        private static Boolean packageFailed=false;



        public static void setExecutionStatus(Boolean status)

        {

            packageFailed=status;

        }

        public void MyInfoMessage(Framework.Utilities.Logging.MessageTypeENUM messageType, string message)

        {

            Framework.Utilities.Logging.DefaultLogger.MyInfoMessage(messageType, message);

        }



        //

        // Run the package

        //

        public void RunPackage(DTSPackage theDTSPackage, string packagefile)

        {

            try

            {

                // Tested before the ".dts" check below, because ".dts" is also a substring of
                // ".dtsx"; the match is case-sensitive, so "LOAD.DTSX" takes the DTS path.
                if (packagefile.IndexOf(".dtsx") > -1) // SSIS

                {

                    // Create a package object and load the existing package.

                    Microsoft.SqlServer.Dts.Runtime.Application app = new Microsoft.SqlServer.Dts.Runtime.Application();



                    // Load package

                    string dir = Path.GetDirectoryName(packagefile);



                    // A bare file name is read from the current folder.
                    if (dir == "")

                        packagefile = Path.GetFullPath(packagefile);



                    MyEventListener eventListener = new MyEventListener();



                    DefaultLogger.WriteInformation("Load DTSX Package from file: Filename=" + packagefile);

                    // The listener is passed to LoadPackage only, not to Execute, so its throwing
                    // OnError covers errors raised while the package loads.
                    Microsoft.SqlServer.Dts.Runtime.Package pkg = app.LoadPackage(packagefile, eventListener);

                    

                    // Set the value of the variables

                    IDictionaryEnumerator ide;

                    ide = theDTSPackage.Parameters.GetEnumerator();

                    while (ide.MoveNext())

                    {

                        string Key = (String)ide.Key;

                        string Value = (String)ide.Value;



                        DefaultLogger.WriteInformation(Key + " = " + Value);



                        foreach (Variable var in pkg.Variables)

                        {

                            // Names are compared ignoring case, so parameter "region" sets
                            // variable "Region"; a parameter that matches no variable is only
                            // logged, and a matched variable receives the string value as given.
                            if (var.Name.ToUpper() == Key.ToUpper())

                            {

                                DefaultLogger.WriteInformation("Change variable:" + var.Name + " = " + var.Value.ToString() + " to " + var.Name + " = " + Value);



                                pkg.Variables[var.Name].Value = Value;

                            }



                        }

                    }



                    // Execute the package.



                    DTSExecResult pkgResults = pkg.Execute();



                    // Check for error

                    if (pkgResults == DTSExecResult.Failure)

                    {

                        // This exception carries no message; the catch below wraps it in an
                        // ApplicationException that names the package.
                        throw new Exception();

                    }



                    DefaultLogger.WriteInformation("DTSX package executed : " + pkgResults.ToString());

                }

                else //DTS

                {

                    DTS.Package package = new DTS.PackageClass();

                    // Reset before each DTS run because the flag is static and may still be true
                    // from an earlier failed run.
                    packageFailed = false;



                    //add an event handler

                    Framework.SqlServer.PackageEventsSink pkgEvents = new Framework.SqlServer.PackageEventsSink(theDTSPackage.PackageName);



                    // Subscribes pkgEvents to the package's events: the connection point found for
                    // this interface ID receives the sink through Advise, so its OnError and
                    // progress callbacks fire during Execute.
                    System.Runtime.InteropServices.ComTypes.IConnectionPointContainer packcpc = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)package;

                    System.Runtime.InteropServices.ComTypes.IConnectionPoint packCP;

                    Guid myGuid = new Guid("10020605-EB1C-11CF-AE6E-00AA004A34D5");

                    packcpc.FindConnectionPoint(ref myGuid, out packCP);

                    int handle;

                    packCP.Advise(pkgEvents, out handle);



                    object VarFlag = null;



                    string filename;

                    // A path containing ".dts" is the package file itself; otherwise packagefile
                    // is treated as a folder and the file name is built from PackageName, so
                    // "C:\pkgs" with PackageName "Load" gives "C:\pkgs\Load.dts".
                    if (packagefile.IndexOf(".dts") > -1)

                    {

                        string dir = Path.GetDirectoryName(packagefile);



                        // A bare file name is read from the current folder.
                        if (dir == "")

                            packagefile = Path.GetFullPath(packagefile);

                    }

                    else

                        packagefile = Path.Combine(packagefile, theDTSPackage.PackageName) + ".dts";



                        // Runs after either branch, so filename holds the resolved path in both
                        // cases.
                        filename = packagefile;

                    

                    DefaultLogger.WriteDebug("Load DTS Package from file: Filename=" + filename);

                    package.LoadFromStorageFile(filename, "", "", "", "", ref VarFlag);



                    // Set the value of the variables

                    IDictionaryEnumerator ide;

                    ide = theDTSPackage.Parameters.GetEnumerator();

                    while (ide.MoveNext())

                    {

                        string Key = (String)ide.Key;

                        string Value = (String)ide.Value;



                        DefaultLogger.WriteDebug(Key + " = " + Value);

                        foreach (DTS.GlobalVariable gv in package.GlobalVariables)

                        {

                            // An existing global variable with the same name, ignoring case, is
                            // removed so that AddGlobalVariable below recreates it with the string
                            // value; names not in the package are simply added.
                            if (gv.Name.ToUpper() == Key.ToUpper())

                            {

                                package.GlobalVariables.Remove(gv.Name);

                            }



                        }

                        package.GlobalVariables.AddGlobalVariable(Key, Value);

                    }



                    // Execute and the UnInitialize

                    package.Execute();

                    package.UnInitialize();



                    // Step errors reported to PackageEventsSink.OnError reach the caller only
                    // through this flag, checked after Execute and UnInitialize have run.
                    if (packageFailed == true)

                        throw new Exception("DTS package failed");



                    package = null;

                }



            }

            catch (System.Runtime.InteropServices.COMException ex)

            {

                // COM errors get their own message; both catches keep the original exception as
                // InnerException.
                throw new ApplicationException("COM Exception in DTS package execution. Package:" + theDTSPackage.PackageName, ex);

            }

            catch (Exception ex)

            {

                throw new ApplicationException("Exception in DTS package execution. Package:" + theDTSPackage.PackageName, ex);

            }

        }

    }



    #region "SSIS EventHander"

    /// <summary>
    /// SSIS load listener that turns every reported error into an exception carrying the source,
    /// subcomponent and description.
    /// </summary>
    class MyEventListener : DefaultEvents

    {

        // Display a message if an error occurs.

        public override bool OnError(DtsObject source,

          int errorCode,

          string subComponent,

          string description,

          string helpFile,

          int helpContext,

          string idofInterfaceWithError)

        {

            throw (new Exception(String.Format("Error in {0}/{1} : {2}", source, subComponent, description)));

        }

    }



    #endregion



    #region "DTS Package Event Handler"

    /// <summary>
    /// DTS event sink registered by RunPackage. It logs start, finish and errors, tracks a row
    /// count between OnStart and OnFinish, and marks the run as failed on any error.
    /// </summary>
    public class PackageEventsSink : PackageEvents, IDTSStdObject

    {

        private String DTSPackagename;

        private long mRowCount;



        public PackageEventsSink(string packagename)

        {

            DTSPackagename = packagename;

        }



        public void OnQueryCancel(string EventSource, ref bool pbCancel)

        {

            // Always answers no, so this sink never cancels the package.
            pbCancel = false;



        }



        public void OnStart(string EventSource)

        {

            mRowCount = 0;

            DefaultLogger.WriteDebug("OnStart, Event Source:" + EventSource);

        }



        public void OnProgress(string EventSource,

          string ProgressDescription,

          int PercentComplete,

          int ProgressCountLow,

          int ProgressCountHigh)

        {

            // Keeps only the latest ProgressCountLow, so the count logged at finish is the last
            // progress value, not a sum.
            mRowCount = ProgressCountLow;

        }



        public void OnError(string EventSource,

          int ErrorCode,

          string Source,

          string Description,

          string HelpFile,

          int HelpContext,

          string IDofInterfaceWithError,

          ref bool pbCancel)

        {

            DefaultLogger.WriteError("OnError, EventSource:" + EventSource + " ErrorCode:" + ErrorCode.ToString() + " Description:" + Description);



            // Execution is allowed to continue; the failure is recorded in RunPackages' static
            // flag and raised after Execute returns.
            pbCancel = false;



            RunPackages.setExecutionStatus(true);

        }



        public void OnFinish(string EventSource)

        {

            string 

                e = String.Empty;



            // A count of zero, as when no progress event arrived, leaves the row suffix out of the
            // log line.
            if (mRowCount > 0)

                e = ", Rows copied: " + mRowCount.ToString();



            DefaultLogger.WriteDebug("OnFinish, Event Source:" + EventSource + e);



        }

    }



    #endregion

}
