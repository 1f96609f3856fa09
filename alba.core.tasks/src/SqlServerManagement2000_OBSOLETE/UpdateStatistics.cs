/*
 * Updates statistics of the named database through a SqlServerTools instance. It reads server,
 * userid, password and database through PropertyHelper rather than the direct hashtable lookups of
 * SqlToolsHelper.
 */
using System.Collections;
using System.Data.SqlClient;

using alba.core;
using Framework.SqlServer;

namespace alba.core.tasks.SqlServerManagement2000_OBSOLETE
{
	public class UpdateStatistics : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string server			=   alba.core.PropertyHelper.GetParameterValue(parameters, "server");
			string userid			=   alba.core.PropertyHelper.GetParameterValue(parameters, "userid");
			string password			=   alba.core.PropertyHelper.GetParameterValue(parameters, "password");
			string database			=   alba.core.PropertyHelper.GetParameterValue(parameters, "database");

			SqlServerTools t = new SqlServerTools(server, userid, password);
			t.UpdateStatistics(database);
		}
	}
}
