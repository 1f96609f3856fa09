/*
 * Helpers for the tasks in this namespace. One creates a SqlServerTools instance from the server,
 * userid and password parameters, and the other builds a plain connection string.
 */
using System.Data.SqlClient;

using System.Collections;
using Framework.SqlServer;

namespace alba.core.tasks.SqlServerManagement2000_OBSOLETE
{
	class SqlToolsHelper
	{
		public static SqlServerTools GetSqlTool(Hashtable parameters)
		{
			string server			=   parameters["server"].ToString();
			string userid			=   parameters["userid"].ToString();
			string password			=   parameters["password"].ToString();

			return (GetSqlTool(server, userid, password));
		}

		public static SqlServerTools GetSqlTool(string server, string userid, string password)
		{
			SqlServerTools st = new SqlServerTools(server, userid,password);

			return (st);
		}
	}

	public class SqlHelper
	{
		/// <summary>
		/// Concatenates the four values without quoting. For example, server S1, database D, user u
		/// and password p give "server=S1;database=D;user id=u;password=p;". All four keys must be
		/// present.
		/// </summary>
		public string GetConnectionString(Hashtable parameters)
		{
			string database =   parameters["database"].ToString();
			string server	=   parameters["server"].ToString();
			string userid	=   parameters["userid"].ToString();
			string password	=   parameters["password"].ToString();

			string cnnStr;
			cnnStr =
				"server=" +
				server +
				";database=" +
				database +
				";user id=" +
				userid +
				";password=" +
				password +
				";";
			return cnnStr;
		}

	}
}
