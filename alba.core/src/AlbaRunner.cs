/*
 * Runs one task session from a dependency file. It first points AlbaZipLib either at the
 * dependency file's folder or at a zip archive, then loads a TaskManager, chooses a log file and
 * runs the tasks. Failures are printed to the console rather than rethrown. The finally block
 * always closes the logger and can then wait for Enter.
 */
using System;
using System.Collections;

using Framework.Utilities.Logging;
using alba.core;

namespace alba.core
{
	/// <summary>
	/// Summary description for AlbaRunner.
	/// </summary>
	public class AlbaRunner
	{
        public void Start(string zipfile, string zipPassword, string dependencyfile, string logfile, bool appendLogFile, bool OverrideRunAttribute, int loglevel, bool HaltOnExit, System.Collections.Hashtable parameters, bool makeRemainingFiles)
		{
			try
			{

				// Without a zip archive the dependency file is read from disk, so its folder
				// becomes the lookup directory and only its bare name is passed on; e.g.
				// C:\jobs\deps.xml gives directory C:\jobs and name deps.xml.
				if((zipfile == null || zipfile.Length == 0))
				{
					AlbaZipLib.Directory = System.IO.Path.GetDirectoryName(dependencyfile);
					dependencyfile = System.IO.Path.GetFileName(dependencyfile);
				}
				else
				{
					AlbaZipLib.ZipPassword = zipPassword;
					AlbaZipLib.ZipFile = zipfile;
				}

				TaskManager manager = new TaskManager();
				manager.SetCollectTaskResults(makeRemainingFiles);
				manager.Load(dependencyfile, dependencyfile, "", parameters, "", OverrideRunAttribute, null);

				// An empty logfile gets a name stamped with the start time in the application base
				// directory, and an alba.logfile property loaded by the manager overrides that
				// name; a null logfile does not match here and is passed on unchanged.
				if(logfile == string.Empty)
				{
					System.DateTime d = System.DateTime.Now;
					logfile = AppDomain.CurrentDomain.BaseDirectory + "alba " + d.ToString("yyyyMMdd HH.mm.ss") + ".log";		
					logfile = PropertyHelper.GetParameterValue(manager.Properties, "alba.logfile", logfile);
				}

				TaskManager.InitLogFile(logfile, appendLogFile, "Log Entries for " + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString());
				manager.loglevel = loglevel;
				manager.Run();
			}
			catch(System.Exception e)
			{
				System.Console.WriteLine("Alba process failed");
				System.Console.WriteLine(e.ToString());
			}
			finally
			{
				// The log is closed after success or failure.
				DefaultLogger.Close();
				if(HaltOnExit)
				{
					System.Console.WriteLine("Press [Enter] key to exit.");
					System.Console.ReadLine();
				}
			}
            

		}
		public AlbaRunner()
		{
            
		}
	}
}
