using System;
using System.IO;
using System.Collections.Specialized;
using System.Threading;
using alba.core;
using Framework.Utilities.Logging;

using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace alba.core.tasks.SqlServerManagement
{
	/// <summary>
	/// Summary description for AttachDatabase.
	/// </summary>
	public class AttachDatabase : ITask
	{

		#region ITask Members

		/// <summary>
		/// Attaches datafile and logfile as name, optionally detaching an existing database of that
		/// name first. Afterwards it turns AutoClose off and applies any DatabaseOptions.*
		/// parameters.
		/// </summary>
		public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters)
		{
			bool detachexisting = false;
			
			//connection			
			string server = PropertyHelper.GetParameterValue(parameters, "server",true);
			string userid = PropertyHelper.GetParameterValue(parameters, "userid",true);
			string password = PropertyHelper.GetParameterValue(parameters, "password",true);

			//define database
			string name = PropertyHelper.GetParameterValue(parameters, "name",true);
			string datafile = PropertyHelper.GetParameterValue(parameters, "datafile",true);
			string logfile = PropertyHelper.GetParameterValue(parameters, "logfile",true);
			string _detachexisting = PropertyHelper.GetParameterValue(parameters, "detachexisting",false);

			if (_detachexisting == "true") detachexisting=true;

			//test whether the mdf is existing
			StringCollection filesCollection = new StringCollection();

			// Only the data file is checked, because attaching with RebuildLog recreates the log.
			if (!File.Exists(datafile))
			{
				throw new System.ApplicationException("The mdf file " + datafile + " could not be found!");
			}

			filesCollection.Add(datafile);
			filesCollection.Add(logfile);

			ServerConnection sc = new ServerConnection(server, userid, password);
			Server sqlserver =new Server(sc);

			
			if (detachexisting)
			{

				//try grant more time to db server to clean up things
				int cntr = 0;
				bool doNext=false;
				// Runs DetachDatabase with the same parameters until the name is gone. That is at
				// most four attempts with one second between them. If the database is still there,
				// the attach below runs anyway.
				while (doNext==false)
				{
					alba.core.ITask task = new DetachDatabase();
					task.Start(properties,parameters);
					
					sqlserver.Databases.Refresh();

					if (!sqlserver.Databases.Contains(name))
					{
						doNext=true;
					}
					else
					{
						if (cntr==3)
						{
							doNext=true;
						}
						else
						{
							cntr++;
							Thread.Sleep(1000);
						}
					}
				}

			}


			//attach
			sqlserver.AttachDatabase(name,filesCollection, AttachOptions.RebuildLog);

			DefaultLogger.WriteInformation("Database file " + datafile + " successfully attached as " + name);

			//We might arrive in the situation that the database is in control of the pc,
			//and that it should switch to auto close before running the procedures.
			//This generates errors in the database for some reason
			sqlserver.Databases[name].DatabaseOptions.AutoClose=false;
			sqlserver.Databases[name].Alter();

			//set database options
			alba.core.ITask taskOptions = new SetDatabaseOptions();
			// This runs after AutoClose is switched off, so a DatabaseOptions.AutoClose parameter
			// can switch it back on.
			taskOptions.Start(properties,parameters);


			
		}

		#endregion
	}
}
