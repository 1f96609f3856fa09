/*
 * Runs a full database backup through SQL Server Management Objects. It connects with a SQL login,
 * writes a compressed backup to a single file device and logs progress every ten percent. The
 * database name is kept in a field because the progress handler, which SMO calls while SqlBackup
 * runs, needs it for its message. Start assigns that field before the backup begins.
 */
using System;
using System.Collections;
using Framework.Utilities;
using Framework.Utilities.Logging;

using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace alba.core.tasks.SqlServerManagement
{
	public class BackupDatabase : ITask
	{
		string mDatabase = string.Empty;
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string server			=   PropertyHelper.GetParameterValue(parameters, "server", true);
			string userid			=   PropertyHelper.GetParameterValue(parameters, "userid", true);
			string password			=   PropertyHelper.GetParameterValue(parameters, "password", true);
			mDatabase				=   PropertyHelper.GetParameterValue(parameters, "database", true);
			string backupFile		=   PropertyHelper.GetParameterValue(parameters, "backupfile.fullpath", true);

			// Connect to the server
			Server backupServer = new Server(new ServerConnection(server, userid, password));

			// Set the timeout value to zero for no timeout.
			backupServer.ConnectionContext.StatementTimeout = 0;

			// Perform the backup
			Backup backup = new Backup();
			// Initialize set to true overwrites any backup sets already in the file instead of
			// appending to them.
			backup.Initialize = true;

			// Compression is always requested; no parameter turns it off.
			backup.CompressionOption = BackupCompressionOptions.On;


			// Specify the Backup properties.
			backup.Database = mDatabase;
			backup.Devices.AddDevice(backupFile, DeviceType.File);
			backup.Action = BackupActionType.Database;
			backup.NoRecovery = false;

		   // With notification set to 10, the handler fires at about 10, 20 and so on up to 100
		   // percent, logging one line each time.
		   backup.PercentCompleteNotification = 10;
		   backup.PercentComplete += new PercentCompleteEventHandler(PercentComplete);

		   // Backup the database
		   backup.SqlBackup(backupServer);
		}

		/// <summary>
		/// Called by SMO during SqlBackup. For example, for database "Sales" at 30 percent it logs
		/// "Backup of database Sales:30% backed up".
		/// </summary>
		private void PercentComplete(object sender, PercentCompleteEventArgs e)
		{
			DefaultLogger.WriteInformation("Backup of database " + mDatabase + ":" + e.Percent + "% backed up");
		}

	}
}
