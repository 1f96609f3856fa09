/*
 * Attaches a database from a data file and a log file through SqlServerTools, which is built from
 * the server, userid and password parameters. Only the exact string "true" in detachexisting
 * passes true to Attach. Any other value, including "True", passes false.
 */
using System.Collections;
using System.Data.SqlClient;

using alba.core;
using Framework.SqlServer;

namespace alba.core.tasks.SqlServerManagement2000_OBSOLETE
{
	public class AttachDatabase : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			bool detachExisting = false;
			string datafile			=   parameters["datafile"].ToString();
			string logfile			=   parameters["logfile"].ToString();
			string name				=   parameters["name"].ToString();
			string detexisting		=   alba.core.PropertyHelper.GetParameterValue(parameters, "detachexisting", false);

			if (detexisting == "true")
			{
				detachExisting = true;
			}
			SqlServerTools st = SqlToolsHelper.GetSqlTool(parameters);

			st.Attach(datafile, logfile, name, detachExisting);
		}
	}
}
