using System;
using System.Collections;
using Framework.Utilities;
using Framework.Utilities.Logging;

using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace alba.core.tasks.SqlServerManagement
{
	/// <summary>
	/// Writes a compressed full backup of the named database to one file, replacing what the file
	/// held.
	/// </summary>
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
			Server backOraServer = new Server(new ServerConnection(server, userid, password));

			// Set the timeout value to zero for no timeout.
			backOraServer.ConnectionContext.StatementTimeout = 0;

			// Perform the backup
			Backup backOra = new Backup();
			// Initialize overwrites existing backup sets in the file instead of appending to them.
			backOra.Initialize = true;

			backOra.CompressionOption = BackupCompressionOptions.On;


			// Specify the Backup properties.
			backOra.Database = mDatabase;
			backOra.Devices.AddDevice(backupFile, DeviceType.File);
			backOra.Action = BackupActionType.Database;
			backOra.NoRecovery = false;

		   // Progress is logged every 10 percent through PercentComplete.
		   backOra.PercentCompleteNotification = 10;
		   backOra.PercentComplete += new PercentCompleteEventHandler(PercentComplete);

		   // Backup the database
		   backOra.SqlBackup(backOraServer);
		}

		private void PercentComplete(object sender, PercentCompleteEventArgs e)
		{
			DefaultLogger.WriteInformation("Backup of database " + mDatabase + ":" + e.Percent + "% backed up");
		}

	}
}
