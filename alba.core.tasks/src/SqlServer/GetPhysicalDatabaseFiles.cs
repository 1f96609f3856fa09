/*
 * Looks up the data and log file paths of database through
 * SqlServerTools.GetDatabasePhysicalFiles, connecting with server, userid and password. Both paths
 * are trimmed and stored as global properties named by the database.data.file and
 * database.log.file parameters, which must be present because a missing key yields null and
 * ToString throws.
 */
using System;
using System.Collections;
using alba.core;
using Framework.SqlServer;

namespace alba.core.tasks.SqlServer
{
	public class GetPhysicalDatabaseFiles : ITask
	{

		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			string server = PropertyHelper.GetParameterValue(parameters, "server");
			string userid = PropertyHelper.GetParameterValue(parameters, "userid");
			string password = PropertyHelper.GetParameterValue(parameters, "password");
			string database = PropertyHelper.GetParameterValue(parameters, "database");

			string dataFile = string.Empty;
			string logFile = string.Empty;

			SqlServerTools st = new SqlServerTools(server,userid,password);

			st.GetDatabasePhysicalFiles(database, out dataFile,out logFile);
			
			string outputDataFilePropertyName=parameters["database.data.file"].ToString();
			string outputLogFilePropertyName=parameters["database.log.file"].ToString();

			GlobalProperties.AddProperty(outputDataFilePropertyName,dataFile.Trim());
			GlobalProperties.AddProperty(outputLogFilePropertyName,logFile.Trim());
		}

		#endregion
	}
}
