/*
 * Refreshes views of the database named in database by delegating to SqlServerTools, which is
 * built from the server credentials.
 */
using System.Collections;
using System.Data.SqlClient;

using Framework.SqlServer;
using alba.core;

namespace alba.core.tasks.SqlServerManagement2000_OBSOLETE
{
	public class RefreshViews : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			SqlServerTools st = SqlToolsHelper.GetSqlTool(parameters);
			st.RefreshViews(parameters["database"].ToString());
		}
	}
}
