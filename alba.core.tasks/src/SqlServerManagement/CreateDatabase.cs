/*
 * Creates the database name through SMO with one primary data file and one log file in
 * datafile.dir. Start makes the directory, runs the DetachDatabase task with the same parameters
 * and deletes any old mdf or ldf file at the target paths. The files and collation are then set on
 * the Database object before Create sends it to the server.
 */
using System.Collections;
using alba.core;

using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

using Framework.Utilities.Logging;

namespace alba.core.tasks.SqlServerManagement
{
	/// <summary>
	/// Summary description for CreateDatabase.
	/// </summary>
	public class CreateDatabase : ITask
	{
		public CreateDatabase()
		{
		}

		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			string server = PropertyHelper.GetParameterValue(parameters, "server",true);
			string userid = PropertyHelper.GetParameterValue(parameters, "userid",true);
			string password = PropertyHelper.GetParameterValue(parameters, "password",true);

			string name = PropertyHelper.GetParameterValue(parameters, "name",true);
			
			string datafileDir = PropertyHelper.GetParameterValue(parameters, "datafile.dir");
			string collation = PropertyHelper.GetParameterValue(parameters, "collation");

			string mdfFilename = PropertyHelper.GetParameterValue(parameters, "mdf.filename");
			string ldfFilename = PropertyHelper.GetParameterValue(parameters, "ldf.filename");

			//create the datafileDir
			System.IO.Directory.CreateDirectory(datafileDir);

			//detach and delete
			alba.core.ITask task = new DetachDatabase();
			task.Start(properties, parameters);

			ServerConnection sc = new ServerConnection(server, userid, password);
			Microsoft.SqlServer.Management.Smo.Server sqlserver = new Microsoft.SqlServer.Management.Smo.Server(sc);

			Database db = new Database(sqlserver, name);

			FileGroup filegroupPrimary = new FileGroup(db, "PRIMARY");

			string df = System.IO.Path.Combine(datafileDir, mdfFilename);
			string lf = System.IO.Path.Combine(datafileDir, ldfFilename);
			
			// File.Delete throws if a file is still held open, which stops the task before any
			// database is created.
			if (System.IO.File.Exists(df))
			{
				System.IO.File.Delete(df);
			}

			if (System.IO.File.Exists(lf))
			{
				System.IO.File.Delete(lf);
			}

			// 50000 goes to DataFile.Size, which SMO measures in kilobytes.
			AddFileToFileGroup(filegroupPrimary,name + "_Data", df, 50000);

			//log
			LogFile lgf = new LogFile(db, name + "_log", lf);
			db.LogFiles.Add(lgf);

			//now add filegroup
			db.FileGroups.Add(filegroupPrimary);

			// Like the files, the collation has to be on the object before Create, which issues
			// the CREATE DATABASE.
			db.Collation =collation;
	
			db.Create();

			db = sqlserver.Databases[name];

		}

		#endregion

		/// <summary>
		/// Every data file added here grows by 10 percent; initialSize is assigned to
		/// DataFile.Size.
		/// </summary>
		private void AddFileToFileGroup(FileGroup fg, string name, string filename, int initialSize)
		{
			//create datafile
			DataFile df = new DataFile(fg, name, filename);
			df.GrowthType = FileGrowthType.Percent;
			df.Growth=10;
			df.Size = initialSize;

			fg.Files.Add(df);
		}
		
	}
}
