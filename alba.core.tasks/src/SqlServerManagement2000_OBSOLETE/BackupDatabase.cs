/*
 * Backs up the database named in database to the file in backupfile by delegating to
 * SqlServerTools, which is built from the server, userid and password parameters.
 */
using System.Collections;
using System.Data.SqlClient;

using Framework.SqlServer;
using alba.core;

namespace alba.core.tasks.SqlServerManagement2000_OBSOLETE
{
	public class BackupDatabase : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string db			=   parameters["database"].ToString();
			string file			=   parameters["backupfile"].ToString();
			
			SqlServerTools st = SqlToolsHelper.GetSqlTool(parameters);
			
			st.BackupDatabase(db, file);
		}
	}
}
