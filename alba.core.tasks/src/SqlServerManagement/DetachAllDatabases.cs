/*
 * Detaches every user database on server. The rows of sys.databases other than master, model,
 * tempdb and msdb are read from master, and the DetachDatabase task runs once per row with a fresh
 * parameter table.
 */
using System.Data.SqlClient;
using System.Collections;
using alba.core;

using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace alba.core.tasks.SqlServerManagement
{
	/// <summary>
	/// Summary description for DetachAllDatabase.
	/// </summary>
	public class DetachAllDatabases : ITask
	{
		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			string strsql="select * from sys.databases where name not in ('master','model','tempdb','msdb')";

			string server = PropertyHelper.GetParameterValue(parameters, "server",true);
			string userid = PropertyHelper.GetParameterValue(parameters, "userid",true);
			string password = PropertyHelper.GetParameterValue(parameters, "password",true);

			string database = "master";

			string connectionstring = 
				"server=" + server + ";" +
				"user id=" + userid + ";"  +
				"database=" + database + ";"  +
				"password=" + password + ";";
			
			ServerConnection sc = new ServerConnection(server, userid, password);
			Server sqlserver =new Server(sc);

			Framework.SqlServer.SqlServerTools st = new Framework.SqlServer.SqlServerTools();

			// Closing the reader closes its connection too.
			using (SqlDataReader reader = st.ExecuteReader(connectionstring,strsql))
			while(reader.Read())
			{
				alba.core.ITask task = new DetachDatabase();
				
				// Only these four keys reach DetachDatabase; none of the caller's other parameters
				// are passed on.
				Hashtable htDetach = new Hashtable();
				htDetach.Add("server",server);
				htDetach.Add("userid",userid);
				htDetach.Add("password",password);
				htDetach.Add("name",reader["name"].ToString());

				task.Start(properties, htDetach);

			}
			
		}

		#endregion
	}
}
