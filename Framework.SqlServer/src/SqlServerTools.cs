using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using Framework.Utilities;
using Framework.Utilities.Logging;
using System.Diagnostics;
using System.Collections;

namespace Framework.SqlServer
{
   /// <summary>
   /// Contains methods for attching and detaching mdf/ldf files to sqlserver.
   /// Also contains an executenonquery method for running sql operations during the attach and detach procedures.
   /// </summary>
   public class SqlServerTools
   {
      private string mServer;
      private string mUid;
      private string mPwd;
      /// <summary>
      /// Returns a <see cref="System.Data.SqlClient.SqlConnection"/> to the database
      /// </summary>
      private SqlConnection GetSqlConnection( string SqlServerName, string database, string userid, string password )
      {
         string sqlConnection;
         sqlConnection = GetConnectionString( SqlServerName, database, userid,password);
         return GetConnection2( sqlConnection );
      }

      /// <summary>
      /// Returns a <see cref="System.Data.SqlClient.SqlConnection"/> to the database
      /// </summary>
      private SqlConnection GetSqlConnection( string database )
      {
         string sqlConnection;
         sqlConnection = GetConnectionString(  database );
         return GetConnection2( sqlConnection );
      }

      /// <summary>
      /// Creates a SqlConnection with retries.
      /// </summary>
      /// <param name="connectionstring"></param>
      /// <returns></returns>
      private SqlConnection GetConnection2(string connectionstring)
      {
         // Opens the connection up to four times: the first attempt plus three retries, 3000 ms
         // apart. Only SqlException is retried; any other failure propagates at once.
         int retries               = 3;
         int retrycount            = 0;
         int idletime              = 3000;
         while( true )
         {
            try
            {
               SqlConnection connection = new SqlConnection(connectionstring);
               connection.Open();
               return connection;
            }
            catch ( SqlException textException)
            {
               // The check comes before the counter is raised, so the exception from the fourth
               // failed attempt is the one rethrown to the caller.
               if ( retrycount == retries )
               {
                  throw textException ;
               }
               // The data source is parsed back out of the connection string so the log names the
               // server without writing the password.
               DefaultLogger.WriteDebug(string.Format("Connection to sql sever {0} failed.",new SqlConnectionStringBuilder(connectionstring).DataSource),textException);
               DefaultLogger.WriteDebug(string.Format("A new attempt in {0} ms.",idletime));
               // Joining the current thread with a timeout blocks it for idletime milliseconds, so
               // this acts as a sleep between attempts.
               System.Threading.Thread.CurrentThread.Join(idletime);
               retrycount++;
            }
         }
      }

      /// <summary>
      /// Assemblers the correct sql connection string.
      /// </summary>
      private string GetConnectionString ( string server, string database, string userid, string password )
      {
         // The builder quotes a value that contains ';' or '=', so it keeps its meaning. Uses SQL
         // Server authentication only.
         SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
         builder.DataSource = server;
         builder.InitialCatalog = database;
         builder.UserID = userid;
         builder.Password = password;
         return builder.ConnectionString;
      }

      /// <summary>
      /// Assemblers the correct sql connection string.
      /// </summary>
      private string GetConnectionString ( string database )
      {
         // Relies on the login fields set by the constructor or by SetLoginParameters; with the
         // empty constructor they stay null until one of the methods that sets them has run.
         return GetConnectionString(mServer,database, mUid, mPwd);
      }

      /// <summary>
      /// Returns an sql connection to the database. 
      /// </summary>
      /// <param name="ConnectionString"></param>
      /// <returns></returns>
      private SqlConnection GetConnection(string ConnectionString)
      {
         // Same retry policy as GetConnection2 (four attempts, 3000 ms apart) but without the
         // debug logging.
         return GetConnection(ConnectionString,3,3000);
      }
      
      /// <summary>
      /// Returns an sql connection to the database. 
      /// </summary>
      /// <param name="ConnectionString"></param>
      /// <param name="maxRetries">The amount of tries equals maxRetries+1 since the first attempt will always happen</param>
      /// <param name="idletime"></param>
      /// <returns></returns>
      private SqlConnection GetConnection( string ConnectionString,int maxRetries, int idletime )
      {
         int retries               = 0;
         try
         {
            while( true )
            {
               try
               {
                  SqlConnection connection = new SqlConnection(ConnectionString);
                  connection.Open();
                  return connection;
               }
               catch ( SqlException textException)
               {
                  if ( retries == maxRetries )
                  {
                     throw textException ;
                  }
                  retries++;
                  System.Threading.Thread.CurrentThread.Join(idletime);
               }
            }
         }
         catch ( Exception textException)
         {
            throw textException ;
         }
      }

      /// <summary>
      /// Quotes one command-line argument. A quote in it, and the backslashes before a quote or
      /// before the closing quote, are escaped, so the program receives the value as it is.
      /// </summary>
      private static string QuoteArgument( string value )
      {
         string quoted = System.Text.RegularExpressions.Regex.Replace(value ?? String.Empty, "(\\\\*)\"", "$1$1\\\"");
         return "\"" + System.Text.RegularExpressions.Regex.Replace(quoted, "(\\\\+)$", "$1$1") + "\"";
      }

      /// <summary>
      /// Creates a string parameter; a missing value is passed as an empty string.
      /// </summary>
      private static SqlParameter CreateParameter( string name, string value )
      {
         // SqlParameter infers its type from the value, so a null value would leave the type
         // unset; an empty string keeps it a string.
         return new SqlParameter(name, value ?? String.Empty);
      }


      /// <summary>
      /// Detaches the datafile and the database if they are attached.
      /// </summary>
      /// <param name="sqlservername"></param>
      /// <param name="userid"></param>
      /// <param name="password"></param>
      /// <param name="MDFFile">The datafile we are trying to attach.</param>
      /// <param name="databasename">The name of the database.</param>
      private void TryDetach(string sqlservername, string userid, string password, string MDFFile, string databasename)
      {
         try
         {
            // Detach if MDF file is already attached.
            DetachDatabaseFile( sqlservername, userid, password, MDFFile);

            // Detach if database is already attached.
            Detach( sqlservername, userid, password, databasename);
         }
         catch ( Exception textException)
         {
            throw textException ;
         }
      }

      /// <summary>
      /// Executes the sql command cmd on the database <c>master</c> and returns an IDataReader.
      /// </summary>
      private IDataReader ExecuteReader(string srv, string uid, string pwd, string cmd, params SqlParameter[] parameters)
      {
         // The caller closes the reader, and that closes the connection too.
         SqlConnection connection = GetSqlConnection( srv, "master",uid, pwd);
         SqlCommand sql = new SqlCommand(cmd, connection);
         sql.Parameters.AddRange(parameters);
         IDataReader reader = sql.ExecuteReader(CommandBehavior.CloseConnection); 
         return (reader);
      }

      /// <summary>
      /// Sets the login <c>userid</c>, <c>password</c> and <c>servername</c> on to device.
      /// </summary>
      private void SetLoginParameters( string sqlservername, string userid, string password)
      {
         mUid = userid;
         mServer = sqlservername;
         mPwd = password;
      }

      /// <summary>
      /// Executes a command on the database master.
      /// </summary>
      private void ExecuteCommand(string sql,string server,string userid,string password, params SqlParameter[] parameters)
      {
         using (SqlConnection conn = GetSqlConnection(server, "master", userid, password))
         {
            SqlCommand command = new SqlCommand(sql, conn);
            command.Parameters.AddRange(parameters);
            // A CommandTimeout of 0 means no limit, which attach, backup and restore commands can
            // need.
            command.CommandTimeout = 0;
            DefaultLogger.WriteDebug("Execute command:" + sql + " on server " + server);
            command.ExecuteNonQuery();
         }
      }
      #region Public

      /// <summary>
      /// Constructor taking the servername and the login details,
      /// and put them in the device.
      /// </summary>
      public SqlServerTools(string servername,string userid,string password){
         mServer = servername;
         mUid = userid;
         mPwd = password;
      }

      /// <summary>
      /// Empty constructor.
      /// </summary>
      public SqlServerTools(){
      }

      /// <summary>
      /// Update statistics for the given database.
      /// </summary>
      /// <param name="databasename"></param>
      public void UpdateStatistics(string databasename)
      {
         string sql = null;
         // 'resample' reuses the previous sampling rate for each statistic instead of the default
         // sample.
         sql = "sp_updatestats 'resample'";

         using (SqlConnection conn = GetSqlConnection(mServer,databasename, mUid,mPwd))
         {
            SqlCommand command = new SqlCommand(sql, conn);
            command.CommandTimeout = 0;
            command.ExecuteNonQuery();
         }
      }

      /// <summary>
      /// Run a sql script on the given database.
      /// </summary>
      public void RunScript(string databasename,string scriptfile, string outputfile)
      {
         // osql takes the password on its command line, so this string is never logged;
         // LogArgString is the masked copy that is written instead. Each value is quoted, so one
         // with spaces stays one argument.
         string ArgString = "-S " + QuoteArgument(mServer) + " -U " + QuoteArgument(mUid) + " -P " + QuoteArgument(mPwd) + " -d " + QuoteArgument(databasename) + " -i" + QuoteArgument(scriptfile) + " -o " + QuoteArgument(outputfile);
         string LogArgString = "-S " + QuoteArgument(mServer) + " -U " + QuoteArgument(mUid) + " -P ******** -d " + QuoteArgument(databasename) + " -i" + QuoteArgument(scriptfile) + " -o " + QuoteArgument(outputfile);
         Process process = new Process();
         // Resolved through PATH because UseShellExecute is false. The exit code is not checked,
         // and script errors go only to the output file.
         process.StartInfo.FileName = "osql";
         process.StartInfo.Arguments = ArgString;
         // Both streams are redirected but never read. A process that writes a lot to them can
         // fill the pipe buffer and block WaitForExit.
         process.StartInfo.RedirectStandardError = true;
         process.StartInfo.RedirectStandardOutput = true;
         process.StartInfo.CreateNoWindow = true;
         process.StartInfo.UseShellExecute = false;
         DefaultLogger.WriteDebug("Starting "+process.StartInfo.FileName +" "+LogArgString);
         process.Start();
         process.WaitForExit();
         DefaultLogger.WriteDebug("Finished "+process.StartInfo.FileName);
      }

      /// <summary>
      ///  Refresh the metadata for the given view
      /// </summary>
      /// <param name="databasename"></param>
      /// <param name="viewname"></param> 
      public void RefreshView(string databasename,string viewname)
      {
         string sql = "EXEC sp_refreshview @viewname";

         using (SqlConnection conn = GetSqlConnection(mServer,databasename, mUid,mPwd))
         {
            SqlCommand command = new SqlCommand(sql, conn);
            command.Parameters.Add(CreateParameter("@viewname", viewname));
            command.CommandTimeout = 0;
            command.ExecuteNonQuery();
         }
      }

      /// <summary>
      /// Refresh the metadata for all the views in the given database.
      /// </summary>
      /// <param name="databasename"></param>
      public void RefreshViews(string databasename)
      {
         string sql = null;
         sql = "DECLARE @viewname varchar(255) ";
         // sysobjects is the database-local compatibility view, so this lists only the views of
         // the database named in the connection.
         sql += " DECLARE myCursor CURSOR FOR select name from sysobjects where xtype = 'V'";
         sql += " OPEN myCursor";
         sql += " FETCH NEXT FROM myCursor  ";
         sql += " INTO @viewname";
         sql += " WHILE @@FETCH_STATUS=0";
         sql += " BEGIN ";
         // sp_refreshview fails on a view that is schema-bound or no longer valid, and that
         // failure ends the whole batch with the cursor left open.
         sql += "\tEXEC sp_refreshview @viewname";
         sql += " \tFETCH NEXT FROM myCursor";
         sql += " \tINTO @viewname";
         sql += " END";
         sql += " CLOSE myCursor";
         sql += " DEALLOCATE myCursor";

         using (SqlConnection conn = GetSqlConnection(mServer,databasename, mUid,mPwd))
         {
            SqlCommand command = new SqlCommand(sql, conn);
            command.CommandTimeout = 0;
            command.ExecuteNonQuery();
         }
      }

      /// <summary>
      /// Restore a database from a backup file, setting logical names.
      /// </summary>
      /// <param name="databasename"></param>
      /// <param name="backupfile"></param>
      public void RestoreDatabase(string databasename,string backupfile,string logicaldataname,string logicallogname, string outputmdffile, string outputldffile)
      {
         RestoreDatabase(mServer, databasename, backupfile, mUid, mPwd, logicaldataname, logicallogname, outputmdffile, outputldffile);
      }

      /// <summary>
      /// Restore a database from a backup file, setting logical names.
      /// </summary>
      /// <param name="databasename"></param>
      /// <param name="backupfile"></param>
      public void RestoreDatabase(string SqlServerName, string databasename, string backupfile,string username, string password, string logicaldataname, string logicallogname, string outputmdffile, string outputldffile)
      {
         string sql = string.Empty;

         try
         {
            // The target must not be attached while it is restored. Detach ignores a database that
            // does not exist, so a first-time restore goes through.
            Detach(SqlServerName,username,password,databasename);

            sql = " RESTORE DATABASE @databasename" ;
            sql = sql +" FROM DISK = @backupfile";
            // REPLACE overwrites an existing database with this name even if the backup came from
            // a different database.
            sql += " WITH REPLACE, ";
            // The logical names must match the ones stored in the backup, or the restore fails.
            // The MOVE targets are paths on the server, not on the client.
            sql += " MOVE @logicaldataname TO @outputmdffile" ;
            sql += " , MOVE @logicallogname TO @outputldffile";

            SqlConnection conn = GetSqlConnection(SqlServerName, "master", username, password);
            DefaultLogger.WriteInformation("Restore database " + databasename + " on server "+SqlServerName+" from file "+backupfile);

            SqlCommand command = new SqlCommand(sql, conn);
            command.Parameters.Add(CreateParameter("@databasename", databasename));
            command.Parameters.Add(CreateParameter("@backupfile", backupfile));
            command.Parameters.Add(CreateParameter("@logicaldataname", logicaldataname));
            command.Parameters.Add(CreateParameter("@outputmdffile", outputmdffile));
            command.Parameters.Add(CreateParameter("@logicallogname", logicallogname));
            command.Parameters.Add(CreateParameter("@outputldffile", outputldffile));
            command.CommandTimeout = 0;
            command.ExecuteNonQuery();
         }
         catch (Exception c)
         {
            throw c;
         }
      }

      /// <summary>
      /// Backup the given database to the given backupfile.
      /// </summary>
      /// <param name="databasename">Name of database</param>
      /// <param name="backupfile">A backup file is outputted in the filesystem from which the database can be restored.</param>
      public void BackupDatabase(string databasename,string backupfile)
      {
         BackupDatabase( mServer, mUid, mPwd,databasename,backupfile);
      }

      /// <summary>
      /// Backup the given database to the given backupfile.
      /// </summary>
      public void BackupDatabase(string SqlServerName,string username, string password, string databasename,string backupfile)
      {
         try
         {
            // MDFFile, path, file and outputfilename are computed but the backup goes to
            // backupfile as given. The lookup still costs a round trip to master.
            string MDFFile = GetMDFFilename( SqlServerName, username, password, databasename);
            string path = Path.GetPathRoot(MDFFile);
            string file = Path.GetFileName(backupfile);
            string outputfilename = Path.Combine(path,file);

            string sql = " BACKUP DATABASE @databasename" ;
            sql = sql +" TO DISK = @backupfile";
            // INIT overwrites the backup sets in an existing file instead of appending to it, so
            // the file only ever holds the latest backup.
            sql += " WITH INIT";

            DefaultLogger.WriteInformation("Backup database " + databasename + " on server "+SqlServerName+" to "+backupfile);
            ExecuteCommand(sql,SqlServerName,username,password, CreateParameter("@databasename", databasename), CreateParameter("@backupfile", backupfile));
         }
         catch (Exception c)
         {
            throw c;
         }
      }

      /// <summary>
      /// Retrieves the name of the physical mdf file belonging to a database.
      /// </summary>
      /// <param name="databasename"></param>
      /// <returns></returns>
      public string GetMDFFilename (string databasename)
      {
         return GetMDFFilename(mServer,mUid,mPwd,databasename);
      }

      /// <summary>
      /// Retrieves the datafilename and logfilename for the given database
      /// </summary>
      /// <param name="databasename"></param>
      /// <param name="MDFFile"></param>
      /// <param name="LDFFile"></param>
      public void GetDatabasePhysicalFiles(string databasename, out string MDFFile, out string LDFFile)
      {
         GetDatabasePhysicalFiles(mServer, mUid, mPwd, databasename,out MDFFile, out LDFFile);
      }

      /// <summary>
      /// Retrieves the datafilename and logfilename for the given database
      /// </summary>
      /// <param name="sqlserver"></param>
      /// <param name="userid"></param>
      /// <param name="password"></param>
      /// <param name="databasename"></param>
      /// <param name="MDFFile"></param>
      /// <param name="LDFFile"></param>
      public void GetDatabasePhysicalFiles(string sqlserver,string userid,string password,string databasename, out string MDFFile, out string LDFFile)
      {
         int file = 0;
         LDFFile = "";
         MDFFile = "";
         string sql = "select saf.fileid as FILEID, saf.filename AS FILENAME ";
         // sysaltfiles lists every file of every database, so the dbid join limits it to the named
         // database. An unknown name gives no rows and both outputs stay empty.
         sql += " from MASTER..sysaltfiles saf inner join MASTER..sysdatabases sd on saf.dbid = sd.dbid and sd.name=@databasename";
         IDataReader reader = ExecuteReader(sqlserver, userid, password, sql, CreateParameter("@databasename", databasename));
         while (reader.Read())
         {
            file = Int32.Parse(reader["FILEID"].ToString());
            // Data file
            if ( file == 1)
            {
               MDFFile = reader["FILENAME"].ToString().Trim();
            }
            // Log file
            else
            {
               LDFFile = reader["FILENAME"].ToString().Trim();
            }
         }
         reader.Close();
      }

      /// <summary>
      /// Retrieves the name of the datafile belonging to a database.
      /// </summary>
      /// <param name="databasename"></param>
      /// <returns></returns>
      public string GetMDFFilename (string sqlserver, string userid, string password, string databasename) 
      {
         string output = String.Empty;
         // sysdatabases.filename holds the primary data file path. If several rows come back, the
         // last one wins; if none do, the result is empty.
         string sql = "SELECT filename FROM master..sysdatabases where name = @databasename";
         IDataReader reader = ExecuteReader(sqlserver,userid,password,sql, CreateParameter("@databasename", databasename));
         while (reader.Read())
         {
            output = reader.GetValue(0).ToString();
         }
         reader.Close();
         return output;
      }

      /// <summary>
      /// If the database file is already attached this function searches the name in which the file is attached.
      /// </summary>
      /// <param name="MDFFile"></param>
      public string GetAttachedName (string MDFFile) 
      {
         return GetAttachedName( mServer, mUid, mPwd, MDFFile);
      }
      
      /// <summary>
      /// If the database file is already attached this function searches the name in which the file is attached.
      /// </summary>
      /// <param name="sqlserver"></param>
      /// <param name="userid"></param>
      /// <param name="password"></param>
      /// <param name="MDFFile"></param>
      /// <returns></returns>
      public string GetAttachedName(string sqlserver,string userid,string password,string MDFFile)
      {
         // This has a side effect: later calls on the same instance that take no server arguments
         // will use these login values.
         SetLoginParameters(sqlserver, userid, password);
         // The datafile can contain multiple log files.
         string output = String.Empty;
         // The match is on the exact path string as the server stored it, so the same file written
         // another way (a different case in a collation that is case-sensitive, a relative path, a
         // UNC path) is not found.
         string sql = "SELECT name FROM master..sysdatabases where filename = @filename";
         IDataReader reader = ExecuteReader(sqlserver,userid,password,sql, CreateParameter("@filename", MDFFile));
         while (reader.Read())
         {
            output = reader.GetValue(0).ToString();
         }
         reader.Close();
         return output;
      }

      /// <summary>
      /// Get a command with a connection directly to the database and prepare the command string.
      /// </summary>
      /// <param name="connectionstring"></param>
      /// <param name="sql"></param>
      /// <param name="sqlparameters"></param>
      /// <returns></returns>
      public SqlCommand GetPreparedStatement2( string connectionstring, string sql, SqlParameter[] sqlparameters  )
      {
         // The caller owns the command and must close command.Connection, which is already open.
         SqlConnection connection = GetConnection(connectionstring);
         SqlCommand command = new SqlCommand(sql,connection);
         foreach ( SqlParameter parameter in sqlparameters )
         {
            command.Parameters.Add(parameter);
         }
         return command;
      }

      /// <summary>
      /// Finds the name by which a database file is attached. Then detaches the file.
      /// </summary>
      /// <param name="sqlservername"></param>
      /// <param name="userid"></param>
      /// <param name="password"></param>
      /// <param name="DatabaseFileName"></param>
      public void DetachDatabaseFile(string sqlservername,string userid,string password, string DatabaseFileName)
      {
         try
         {
            // The datafile can contain multiple log files.
            string attachedname = GetAttachedName( sqlservername, userid, password, DatabaseFileName);
            // An empty result means the file is not attached, so there is nothing to detach.
            if( !attachedname.Equals(String.Empty))
            {
               Detach(sqlservername,userid,password,attachedname);
            }
         }
         catch ( SqlException sqlex )
         {
            throw sqlex;
         }
         catch ( Exception ex )
         {
            throw ex;
         }
      }

      /// <summary>
      /// Detaches the database using the login parameters that have already been set.
      /// </summary>
      public void Detach(string databasename)
      {
         Detach( mServer, mUid, mPwd,databasename);
      }

      /// <summary>
      /// Detaches the database if it is attached, after switching it to single user mode.
      /// </summary>
      public void Detach( string sqlservername, string userid, string password, string databasename)
      {
         string commandText = String.Empty;
         try
         {
            SetLoginParameters(sqlservername,userid,password);

            string MDFFile = String.Empty;
            string LDFFile = String.Empty;
            GetDatabasePhysicalFiles(sqlservername, userid, password, databasename, out MDFFile, out LDFFile);
            // An empty data file path means the database was not found, so the call does nothing
            // instead of failing.
            if (MDFFile != String.Empty)
            {
               DefaultLogger.WriteInformation("Detach database " + databasename +" on server "+ sqlservername);
               DefaultLogger.WriteInformation("\t Data:" + MDFFile);
               DefaultLogger.WriteInformation("\t Log:" + LDFFile);
               SqlConnection connection = GetSqlConnection(sqlservername, "master", userid, password);

               // First request single user 
               try
               {
                  // ALTER DATABASE cannot take a variable for the database name, so the statement
                  // is built with QUOTENAME and run as dynamic SQL. Other connections get 10
                  // seconds before their transactions are rolled back.
                  commandText = " DECLARE @sql nvarchar(4000) SET @sql = N'ALTER DATABASE ' + QUOTENAME(@databasename) + N' SET SINGLE_USER WITH ROLLBACK AFTER 10 SECONDS' EXEC (@sql)";
                  SqlCommand singleUserCommand = new SqlCommand(commandText, connection);
                  singleUserCommand.Parameters.Add(CreateParameter("@databasename", databasename));
                  singleUserCommand.ExecuteNonQuery();
               }
               catch (SqlException sqlEx1)
               {
                  // A failure to switch to single user is only logged; the detach below then fails
                  // on its own if users are still connected.
                  DefaultLogger.WriteDebug(sqlEx1.Message);
               }
               catch (Exception exc)
               {
                  DefaultLogger.WriteDebug(exc.Message);
               }

               // Now we detach database
               commandText = " EXEC sp_detach_db @databasename" ;
               SqlCommand sql = new SqlCommand(commandText, connection);
               sql.Parameters.Add(CreateParameter("@databasename", databasename));
               try
               {
                  sql.ExecuteNonQuery();
               }
               finally
               {
                  // The connection is closed after a failed detach too.
                  connection.Close();
               }
            }
         }
         // Ignore a database that does not exist.
         catch ( SqlException sqlEx )
         {
            // 15010 is the "does not exist" error that this method ignores.
            if ( sqlEx.Number == 15010 )
            {
               DefaultLogger.WriteDebug(sqlEx.ToString());
            }
            else
            {
               throw sqlEx;
            }
         }
         catch ( Exception textException)
         {
            throw textException ;
         }
      }

      /// <summary>
      /// Attaches a database file.
      /// </summary>
      /// <param name="MDFFile"></param>
      /// <param name="LDFFile"></param>
      /// <param name="databasename"></param>
      /// <param name="DetachExisting"></param>
      public void Attach(string MDFFile, string LDFFile, string databasename,bool DetachExisting)
      {
         Attach( mServer, mUid, mPwd, MDFFile,LDFFile, databasename, DetachExisting);
      }

      /// <summary>
      /// Attaches a database file.
      /// </summary>
      /// <param name="sqlservername"></param>
      /// <param name="userid"></param>
      /// <param name="password"></param>
      /// <param name="MDFFile"></param>
      /// <param name="LDFFile"></param>
      /// <param name="databasename"></param>
      /// <param name="DetachExisting"></param>
      public void Attach(string sqlservername,string userid,string password, string MDFFile, string LDFFile, string databasename, bool DetachExisting)
      {
         SetLoginParameters(sqlservername,userid,password);

         if ( DetachExisting ) TryDetach( sqlservername, userid, password, MDFFile, databasename);

         //Attach
         try
         {
            AttachDB( sqlservername, userid, password, databasename, MDFFile, LDFFile );
         }
         // Database was already attached.
         catch ( SqlException sqlEx )
         {
            // 1801 (the database already exists) is accepted only when no detach was requested.
            // After a detach, a leftover database with the same name is a real failure.
            if (sqlEx.Number == 1801 && !DetachExisting)  
            {
               DefaultLogger.WriteInformation( "Database " + databasename + " was already attached." );
            }
            else 
            {
               throw;
            }
         }
         catch( Exception )
         {
            throw;
         }
      }

      /// <summary>
      /// Attaches database.
      /// </summary>
      /// <param name="dbname"></param>
      /// <param name="filename1"></param>
      /// <param name="filename2"></param>
      public void AttachDB( string dbname, string filename1,string filename2  )
      {
         AttachDB( mServer, mUid, mPwd, dbname,filename1,filename2);
      }

      /// <summary>
      /// Attaches database.
      /// </summary>
      /// <param name="sqlservername"></param>
      /// <param name="userid"></param>
      /// <param name="password"></param>
      /// <param name="dbname"></param>
      /// <param name="filename1"></param>
      /// <param name="filename2"></param>
      public void AttachDB(string sqlservername,string userid,string password, string dbname, string filename1, string filename2)
      {
         SetLoginParameters( sqlservername, userid, password);

         //Query
         string commandText = "EXEC sp_attach_db @dbname, @filename1, @filename2";

         //Check if the files exist
         if ( !File.Exists( filename1 ) )
         {
            // The data file and the log file are both required, because sp_attach_db is called
            // with exactly two files.
            throw new ApplicationException("Data file " + filename1 + " does not exist." );
         }
         if ( !File.Exists( filename2 ) )
         {
            throw new ApplicationException("Data file " + filename2 + " does not exist." );
         }

         //Attach
         DefaultLogger.WriteInformation("Attach " + filename1 + " as " + dbname);
         try 
         {
            ExecuteCommand(commandText,sqlservername,userid,password, CreateParameter("@dbname", dbname), CreateParameter("@filename1", filename1), CreateParameter("@filename2", filename2));
         }
         catch (SqlException sqlEx1)
         {
            throw sqlEx1;
         }
         catch (Exception)
         {
            throw;
         }
      }

      /// <summary>
      /// Runs a dts sql package on the current machine, using the given parameters.
      /// </summary>
      /// <param name="dtspackage"></param>
      /// <param name="packageParameters"></param>
      public void RunDTSPackageOnLocalServer(string dtspackage,System.Collections.Hashtable packageParameters)
      {
         DTSPackage package = new DTSPackage(dtspackage);
         // Keys and values are sent as strings. A null value throws here, before the package runs.
         foreach ( DictionaryEntry packageParameter in packageParameters)
         {
            package.SetParameterValue(packageParameter.Key.ToString(),packageParameter.Value.ToString() );
         }
         {
            RunPackages runpackage = new RunPackages();
            runpackage.RunPackage(package,dtspackage);
         }
      }

      /// <summary>
      /// Executes a command that returns a string.
      /// </summary>
      /// <param name="connectionstring"></param>
      /// <param name="sql"></param>
      /// <param name="dummy1"></param>
      public string ExecuteScalar3(string connectionstring, string sql, string dummy1)
      {
         // The literal text "NULL" is what gets returned when the query gives no row or a SQL
         // null. A database NULL comes back as DBNull, whose ToString is empty, so it is not
         // caught here.
         string output = "NULL";
         SqlConnection connection = GetConnection(connectionstring);
         SqlCommand command = new SqlCommand(sql,connection);
         try
         {
            // ExecuteScalar returns null when there is no row, and ToString on that throws the
            // NullReferenceException caught below. The connection is closed afterwards.
            output = command.ExecuteScalar().ToString();
            return output;
         }
         catch (NullReferenceException)
         {
            return output;
         }
         catch (Exception)
         {
            throw;
         }
         finally
         {
            connection.Close();
         }
      }

      /// <summary>
      /// Executes a command that returns a single value.
      /// </summary>
      /// <param name="connectionstring"></param>
      /// <param name="command"></param>
      public object ExecuteScalar2(string connectionstring, string command)
      {
         SqlConnection connection = GetConnection(connectionstring);
         try
         {
            SqlCommand myCommand = new SqlCommand(command, connection);
            object output = myCommand.ExecuteScalar();
            return output;
         }
         catch ( Exception ex) 
         {
            throw ex;
         }
         finally 
         {
            connection.Close();
         }
      }

      /// <summary>
      /// Executes the sql command defined in <c>selectcommand</c> and returns a <see cref="System.Data.DataSet"/>.
      /// </summary>
      public DataSet ExecuteDataset(string connectionstring, string selectcommand)
      {
         SqlDataAdapter adapter = new SqlDataAdapter(selectcommand, connectionstring);
         // The command timeout is in seconds, so 60000 is about 16.7 hours. The adapter opens and
         // closes the connection itself.
         adapter.SelectCommand.CommandTimeout = 60000; // Override default command timeout.
         DataSet ds  = new DataSet();
         adapter.Fill(ds);
         return ds;
      }

      /// <summary>
      /// Executes a procedure without parameters that does not return anything.
      /// </summary>
      public void ExecuteStoredProcedure(string connectionstring, string spname)
      {
         ExecuteStoredProcedure(connectionstring, spname, null);
      }

      /// <summary>
      /// Executes a procedure that does not return anything.
      /// </summary>
      public void ExecuteStoredProcedure(string connectionstring, string spname, SqlParameter[] parameters)
      {
         // The call is retried on SqlException up to three more times, 3000 ms apart, over the
         // same connection. A procedure that partly ran before failing can therefore run more than
         // once.
         int retries = 0;
         int maxretries = 3;
         int idletime = 3000;
         SqlConnection connection = null;
         SqlCommand command = null;
         try
         {
            connection = GetConnection(connectionstring);
            while (true)
            {
               try
               {
                  command = new SqlCommand(spname, connection);
                  command.CommandType = CommandType.StoredProcedure;
                  command.CommandTimeout = 0;
                  // The same SqlParameter objects are added again on every retry. A parameter can
                  // belong to only one command's collection, so the old collection is cleared
                  // before a new command is built.
                  command.Parameters.Clear();

                  if (parameters != null)
                  {
                     foreach (SqlParameter parameter in parameters)
                     {
                        command.Parameters.Add(parameter);
                     }
                  }

                  command.ExecuteNonQuery();
                  command.Connection.Close();
                  // The parameters are cleared so the caller's SqlParameter objects are released
                  // and can be reused in another command.
                  command.Parameters.Clear();
                  command.Dispose();
                  command = null;
                  break;
               }
               catch ( SqlException m)
               {
                  if ( retries == maxretries )
                  {
                     throw m ;
                  }
                  else
                  {
                     if (command != null)
                     {
                        command.Parameters.Clear();
                     }
                     retries ++;
                     System.Threading.Thread.CurrentThread.Join(idletime);
                  }
               }
            }
         }
         catch ( Exception x)
         {
            throw x;
         }
         finally
         {
            if (connection != null)
            {
               connection.Close();
            }
         }
      }

      /// <summary>
      /// Executes an sql command that does not return anything, based on a prepared statement.
      /// </summary>
      /// <param name="preparedStatement"></param>
      /// <param name="sqlparameters"></param>
		public int ExecuteNonQuery( SqlCommand preparedStatement, SqlParameter[] sqlparameters)
      {
			foreach ( SqlParameter parameter in sqlparameters )
			{
				// Only the values are copied. Each name must already exist in the prepared
				// command's collection, or the indexer throws.
				preparedStatement.Parameters[parameter.ParameterName].Value = parameter.Value;
			}
			return preparedStatement.ExecuteNonQuery();
		}
 
      /// <summary>
      /// Executes an sql command that does not return anything.
      /// </summary>
      public int ExecuteNonQuery( string connectionstring, string sql )
      {
			try
			{
				// The connection is closed after the command runs.
				using (SqlConnection connection = GetConnection(connectionstring))
				{
					SqlCommand command = new SqlCommand(sql,connection);
					command.CommandTimeout = 0;
					return command.ExecuteNonQuery();
				}

			}
			catch( Exception e )
			{
				throw e;
			}
      }

      /// <summary>
      /// Executes an sql command that returns an <see cref="System.Data.SqlClient.SqlDataReader"/>.
      /// </summary>
      public SqlDataReader ExecuteReader(string connectionstring, string spname, SqlParameter[] parameters)
      {
         SqlConnection connection = GetConnection(connectionstring);
         SqlDataReader reader ;
         try 
         {
            SqlCommand command = new SqlCommand(spname, connection);
            command.CommandType = CommandType.StoredProcedure;
            command.CommandTimeout = 0;
            command.Parameters.Clear();                
            
            // A null parameters array throws here, and that exception also closes the connection.
            foreach( SqlParameter parameter in parameters)
            {
               command.Parameters.Add(parameter);
            }
            
            // The connection stays open for the reader and is closed here only on failure. The
            // caller must close it through reader or connection.
            reader = command.ExecuteReader();
         }
         catch (Exception x)
         {
            connection.Close();
            throw x;
         }
         return reader;
      }

      /// <summary>
      /// Executes an sql string and returns a sqldatreader object.
      /// </summary>
      public SqlDataReader ExecuteReader( string connectionstring,string sql)
      {
         SqlConnection connection = GetConnection(connectionstring);
         SqlCommand command = new SqlCommand(sql,connection);
         command.CommandTimeout = 0;
         // The caller closes the reader, and that closes the connection too.
         SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
         return reader;
      }
      #endregion
   }
}
