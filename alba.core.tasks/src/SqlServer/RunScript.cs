/*
 * Runs a script against a database by handing server, userid, password, database, script and
 * outputfile from the task parameters to SqlServerTools.RunScript; the instance is built with the
 * server credentials and the rest is passed per call.
 */
using System.Data.SqlClient;
using System.Collections;
using alba.core;


namespace alba.core.tasks.SqlServer
{
	public class RunScript : ITask
	{

		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			string server = PropertyHelper.GetParameterValue(parameters, "server");
			string userid = PropertyHelper.GetParameterValue(parameters, "userid");
			string password = PropertyHelper.GetParameterValue(parameters, "password");
			string database = PropertyHelper.GetParameterValue(parameters, "database");
			string script = PropertyHelper.GetParameterValue(parameters, "script");
			string outputFile = PropertyHelper.GetParameterValue(parameters, "outputfile");
			
			Framework.SqlServer.SqlServerTools st = new Framework.SqlServer.SqlServerTools(server,userid,password);

			st.RunScript(database,script,outputFile);

		}

		#endregion
	}
}
