/*
 * Shrinks a database by building one T-SQL batch and running it through the SqlServer Execute task
 * with timeout 0. The batch reads the logical names of file ids 1 and 2 from sysfiles and shrinks
 * the data file. It then truncates the log without backing it up and shrinks the log file.
 */
using System.Collections;

using alba.core;
using alba.core.tasks.SqlServer;

namespace alba.core.tasks.SqlServerManagement2000_OBSOLETE
{
	/// <summary>
	/// Task for shrinking a sql server database
	/// </summary>
	public class Shrink : ITask
	{
		#region ITask Members

		public void Start(System.Collections.Hashtable properties, System.Collections.Hashtable parameters)
		{
			string command;

			// Get SQL Connection information
			string server			=   alba.core.PropertyHelper.GetParameterValue(parameters, "server");
			string userid			=   alba.core.PropertyHelper.GetParameterValue(parameters, "userid");
			string password			=   alba.core.PropertyHelper.GetParameterValue(parameters, "password");
			string database			=   alba.core.PropertyHelper.GetParameterValue(parameters, "database");

			command = "DECLARE @DataName nvarchar(128) ";
			command += " DECLARE @LogName nvarchar(128)";
			// sysfiles is read in the connection's current database, which the connection string
			// sets from the database parameter. This way the files looked up and the database
			// named in BACKUP LOG are the same.
			command += " SELECT @DataName = name FROM sysfiles WHERE fileid = 1";
			command += " SELECT @LogName = name FROM sysfiles WHERE fileid = 2";
			command += " SELECT @DataName=RTRIM(@DataName)";
			command += " SELECT @LogName=RTRIM(@LogName)";
			command += " DBCC SHRINKFILE(@DataName)";
			command += " backup log " + QuoteName(database) + " with TRUNCATE_ONLY";
			command += " DBCC SHRINKFILE(@LogName)";
			command += " SET QUOTED_IDENTIFIER OFF ";
			command += " SET ANSI_NULLS ON ";
			
			Hashtable table = new Hashtable();
			table.Add("command", command);
			table.Add("userid", userid);
			table.Add("database", database);
			table.Add("password", password);
			table.Add("server", server);

			//SQLExecute
			table.Add("timeout", "0");
			// The connection string is built from the same table and then added to it, so Execute
			// receives both the separate fields and the assembled string.
			table.Add("connectionstring", new SqlHelper().GetConnectionString(table));

			ITask fileTask = new alba.core.tasks.SqlServer.Execute();
			fileTask.Start(null, table);
		}

		/// <summary>
		/// Brackets the name as a SQL Server identifier, doubling any ] so that it cannot end the
		/// brackets early. For example, a]b becomes [a]]b], and null becomes [].
		/// </summary>
		private static string QuoteName(string name)
		{
			return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
		}

		#endregion
	}
}
