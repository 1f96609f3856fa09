/*
 * Detaches the database named in database by delegating to SqlServerTools, which is built from the
 * server, userid and password parameters.
 */
using System.Collections;
using System.Data.SqlClient;

using Framework.SqlServer;
using alba.core;

namespace alba.core.tasks.SqlServerManagement2000_OBSOLETE
{
	public class DetachDatabase : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			SqlServerTools st = SqlToolsHelper.GetSqlTool(parameters);

			st.Detach(parameters["database"].ToString());
		}
	}
}
