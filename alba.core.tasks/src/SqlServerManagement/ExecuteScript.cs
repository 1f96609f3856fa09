/*
 * Reads a T-SQL script file and runs it through an SMO server connection built from the
 * connectionstring parameter, sending informational server messages to the log. A missing file
 * raises an ApplicationException. An ExecutionFailureException is logged as an error and not
 * rethrown, and every other exception propagates.
 */
using System.IO;
using System.Collections;
using alba.core;
using Framework.Utilities;
using Framework.Utilities.Logging;

using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace alba.core.tasks.SqlServerManagement
{
	/// <summary>
	/// Task for executing a script
	/// </summary>
	public class ExecuteScript : ITask
	{
		public event SqlInfoMessageEventHandler InfoMessage;

		/// <summary>
		/// Handles server messages such as PRINT output. Each entry in the event's error collection
		/// is logged as one information line.
		/// </summary>
		private void _InfoMessage(object sender, SqlInfoMessageEventArgs e)
		{
			foreach (SqlError sqlerr in e.Errors)
			{
				DefaultLogger.WriteInformation(sqlerr.Message);
			}
		}

		public void Start(Hashtable properties, Hashtable parameters)
		{
			string connectionString =
				PropertyHelper.GetParameterValue(parameters, "connectionstring", true);

			string scriptFile =
				PropertyHelper.GetParameterValue(parameters, "script.fullpath", true);

			if (File.Exists(scriptFile))
			{
				Server s = new Server();
				FileInfo info = new FileInfo(scriptFile);
				string script;
				using (StreamReader reader = info.OpenText())
				{
					script = reader.ReadToEnd();
				}
				DefaultLogger.WriteInformation("Executing " + scriptFile);
				try
				{
					s.ConnectionContext.ConnectionString = connectionString;
					// The handler is attached before execution so that messages from the whole
					// script reach the log.
					s.ConnectionContext.InfoMessage += new SqlInfoMessageEventHandler(_InfoMessage);
					// The whole file content is passed in one call. SMO's ExecuteNonQuery accepts
					// scripts that contain GO batch separators.
					s.ConnectionContext.ExecuteNonQuery(script);
					DefaultLogger.WriteDebug("Script " + script + " successfully executed!");
				}
				catch (ExecutionFailureException eex)
				{
					DefaultLogger.WriteError(eex.Message + "\n" + eex.InnerException.ToString());
				}
				catch (System.Exception e)
				{
					throw e;
				}
			}
			else
			{
				throw new System.ApplicationException("File " + scriptFile + " does not exist!");
			}
		}
	}
}
