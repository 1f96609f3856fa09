/*
 * Restores the database named in database from restorefile. It passes the logical data and log
 * names and their target paths to SqlServerTools. Every key is read directly from the hashtable,
 * so each one, plus server, userid and password, must be present.
 */
using System.Collections;
using System.Data.SqlClient;

using Framework.SqlServer;
using alba.core;

namespace alba.core.tasks.SqlServerManagement2000_OBSOLETE
{
	public class RestoreDatabase : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string db				= parameters["database"].ToString();
			string file				= parameters["restorefile"].ToString();
			string logicalDataName	= parameters["logical.data.name"].ToString();
			string logicalLogName	= parameters["logical.log.name"].ToString();
			string dataOutput		= parameters["output.data.fullpath"].ToString();
			string logOutput		= parameters["output.log.fullpath"].ToString();


			SqlServerTools st = SqlToolsHelper.GetSqlTool(parameters);

			st.RestoreDatabase(
				db, 
				file,
				logicalDataName,
				logicalLogName,
				dataOutput,
				logOutput);
		}
	}
}
