/*
 * Chooses between running tasks and resetting run properties. With no resetVal it starts an
 * AlbaRunner; otherwise it hands the task file, its folder and resetVal to
 * TaskManager.SetAllRunProperties and runs nothing. Errors are reported on the console and not
 * rethrown.
 */
using System;

namespace alba.core
{
	/// <summary>
	/// Summary description for AlbaStart.
	/// </summary>
	public class AlbaStart
	{
		public void StartAlba(string zipfile, string zipPassword, string tasks, string logfile, bool appendLogFile, bool overriderun, int loglevel, bool haltonexit, System.Collections.Hashtable cmdlineParameters, bool executeRemain, string resetVal, string remain)			
		{
			try
			{
				if(resetVal == null || resetVal == string.Empty)
				{
					AlbaRunner albaRunner = new AlbaRunner();

					// remain can only switch remaining-file output on, and it is matched
					// case-insensitively; any other value keeps executeRemain as passed in.
					if(remain != null && remain.ToUpper() == "TRUE")
					{
						executeRemain = true;
					}
					albaRunner.Start(zipfile, zipPassword, tasks, logfile, appendLogFile, overriderun, loglevel, haltonexit, cmdlineParameters, executeRemain);					
				}
				else
				{
					TaskManager manager = new TaskManager();
					manager.SetAllRunProperties(tasks, System.IO.Path.GetDirectoryName(tasks), resetVal, null);
				}
			}
			catch(System.Exception e)
			{
				System.Console.WriteLine("Severe error! " + e.Message + " Try to write remaining file(s)...");
			}			

		}

	}
}
