/*
 * Restores a database from a single backup file through SMO. It replaces any existing database of
 * that name, moves its data and log files to the given paths, and logs progress every ten percent
 * and the verification result. The database name is held in a field so that the progress handler
 * can log it while SqlRestore runs.
 */
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using System.Collections;

using Framework.Utilities;
using Framework.Utilities.Logging;

namespace alba.core.tasks.SqlServerManagement
{
	public class RestoreDatabase : ITask
	{
		string mDatabase = string.Empty;

		public void Start(Hashtable properties, Hashtable parameters)
		{
			string server			=	PropertyHelper.GetParameterValue(parameters, "server", true);
			string userid			=   PropertyHelper.GetParameterValue(parameters, "userid", true);
			string password			=   PropertyHelper.GetParameterValue(parameters, "password", true);
			mDatabase				=   PropertyHelper.GetParameterValue(parameters, "database", true);
			string backupFile		=   PropertyHelper.GetParameterValue(parameters, "backupfile.fullpath", true);
			// These four keys are read directly from the hashtable and must be present. The
			// logical names must match those recorded in the backup, as listed by RESTORE
			// FILELISTONLY.
			string logicalDataName	=	parameters["logical.data.name"].ToString();
			string logicalLogName	=	parameters["logical.log.name"].ToString();
			string dataOutput		=	parameters["output.data.fullpath"].ToString();
			string logOutput		=	parameters["output.log.fullpath"].ToString();

			// Connect to the server
			Server restoreServer = new Server(new ServerConnection(server, userid, password));

			// Set the timeout value to zero for no timeout.
			restoreServer.ConnectionContext.StatementTimeout = 0;

			// Perform the restore
			// Create Restore.
			Restore restore = new Restore();

			RelocateFile dataFile = new RelocateFile(logicalDataName, dataOutput);
			RelocateFile logFile = new RelocateFile(logicalLogName, logOutput);

			// Specify the Restore properties.
			restore.Database = mDatabase;
			restore.Devices.AddDevice(backupFile, DeviceType.File);

			dataFile.LogicalFileName = logicalDataName;
			dataFile.PhysicalFileName = dataOutput;

			logFile.LogicalFileName = logicalLogName;
			logFile.PhysicalFileName = logOutput;

			// Exactly one data file and one log file are relocated. Any other files in the backup
			// are restored to the paths recorded in it.
			restore.RelocateFiles.Add(dataFile);
			restore.RelocateFiles.Add(logFile);

			restore.NoRecovery = false;
			// ReplaceDatabase overwrites an existing database of the same name. NoRecovery set to
			// false leaves the restored database online.
			restore.ReplaceDatabase = true;
			restore.PercentCompleteNotification = 10;
			restore.PercentComplete += new PercentCompleteEventHandler(PercentComplete);
			restore.VerifyComplete += new VerifyCompleteEventHandler(VerifyComplete);

			// Restore the database
			restore.SqlRestore(restoreServer);
		}
		
		/// <summary>
		/// Logs the verification outcome when SMO raises VerifyComplete during the restore.
		/// </summary>
		private void VerifyComplete(object sender, Microsoft.SqlServer.Management.Smo.VerifyCompleteEventArgs e)
		{
			DefaultLogger.WriteInformation("Restore ok:" + e.VerifySuccess);
		}
		private void PercentComplete(object sender, PercentCompleteEventArgs e)
		{
			// For example, database "Sales" at 40 percent logs "Restore database Sales:40%
			// restored.".
			DefaultLogger.WriteInformation("Restore database " + mDatabase + ":" + e.Percent + "% restored.");
		}
	}
}
