/*
 * Uses SQL Server Management Objects to detach, attach, back up and restore databases, and to wait
 * until a database reports Normal status. Each public method opens its own Server through
 * GetServer with a SQL login, so no connection state is kept between calls.
 */
using System;

using Microsoft.SqlServer.Management.Common;

using Microsoft.SqlServer.Management.Smo;



namespace Framework.SqlServer

{

    public class SqlServerManagement

    {

        private Server GetServer(string Server, string UserId, string Password)

        {

            ServerConnection server;



            server = new ServerConnection(Server, UserId, Password);

            Server s = new Server(server);

            return s;

        }



        public void DetachDatabase(string Server, string UserId, string Password, string Database, Boolean ForceDetach)

        {

            Server s = GetServer(Server, UserId, Password);



            try

            {

                // A database that is not attached throws ApplicationException instead of being
                // skipped.
                if (s.Databases.Contains(Database))

                {

                    // Detach Database

                    if (ForceDetach == true)

                    {

                        // A forced detach ends current sessions, switches the database to
                        // single-user and applies that with immediate rollback of open
                        // transactions, so other connections cannot block the detach.
                        Database db = s.Databases[Database];

                        // Terminate any users logged into the database

                        s.KillAllProcesses(Database);



                        // Make the database single user

                        db.DatabaseOptions.UserAccess = DatabaseUserAccess.Single;



                        try

                        {

                            // Alter the database to implement the single user mode

                            db.Alter(TerminationClause.RollbackTransactionsImmediately);

                        }

                        catch (Exception exc)

                        {

                            throw exc;

                        }

                    }

                    // The false argument skips updating statistics before the detach.
                    s.DetachDatabase(Database, false);

                }

                else

                {

                    throw new ApplicationException("Database " + Database + " is not attached.");

                }

            }

            catch (SqlServerManagementException ex)

            {

                throw ex;

            }

            catch (Exception exc)

            {

                throw exc;

            }

        }



        public void AttachDatabase(string Server, string UserID, string Password, string Database, string mdffile, string ldffile)

        {

            Server s = GetServer(Server, UserID, Password);



            System.Collections.Specialized.StringCollection FilesCollection = new System.Collections.Specialized.StringCollection();



            // The data file is added first, then the log file, and both go to the attach as one
            // file list.
            FilesCollection.Add(mdffile);

            FilesCollection.Add(ldffile);



            s.Databases.Refresh();



            s.AttachDatabase(Database, FilesCollection, AttachOptions.RebuildLog);



        }



        public void BackupDatabase(string Server, string UserID, string Password, string Database, string BackupFile)

        {

            Server s = GetServer(Server, UserID, Password);

            // A timeout of zero lets the backup statement run with no time limit.
            s.ConnectionContext.StatementTimeout = 0;



            Backup bkpDBFull = new Backup();



            bkpDBFull.Database = Database;

            bkpDBFull.Devices.AddDevice(BackupFile, DeviceType.File);

            // A full database backup, written to the single file device added above.
            bkpDBFull.Action = BackupActionType.Database;



            bkpDBFull.SqlBackup(s);

        }

        

        public void RestoreDatabase(string Server, string UserID, string Password, string Database, string RestoreFile)

        {

            Server s = GetServer(Server, UserID, Password);



            Restore res = new Restore();

            BackupDeviceItem bkpDevice = new BackupDeviceItem(RestoreFile, DeviceType.File);

            // Looking up a name that is not present gives no database, so the database must
            // already exist; its recovery model is altered before the restore.
            Database dbase = s.Databases[Database];



            res.Database = Database;

            // ReplaceDatabase lets the restore overwrite the existing database.
            res.ReplaceDatabase = true;

            res.Action = RestoreActionType.Database;

            res.Devices.Add(bkpDevice);

            // Order matters here: the recovery model is set and applied, then every session on the
            // database is ended, then the restore runs, and finally the database is set online and
            // the server refreshed.
            dbase.DatabaseOptions.RecoveryModel = RecoveryModel.Simple;

            dbase.Alter();

            s.KillAllProcesses(dbase.Name);

            res.SqlRestore(s);

            dbase.SetOnline();

            s.Refresh();



        }



        public Boolean WaitForDatabaseStatusNormal(string Server, string UserID, string Password, string Database)

        {

            Boolean 

                flag=false;



            Server s = GetServer(Server, UserID, Password);

            Database dbase = s.Databases[Database];



            // Polls until Status is Normal and calls SetOnline whenever the status is Offline.
            // Every other status waits for the next pass, with no delay between passes, and the
            // method returns only true.
            do

            {



                switch (dbase.Status)

                {

                    case DatabaseStatus.Normal:

                        flag=true;

                        break;

                    case DatabaseStatus.Offline:

                        dbase.SetOnline();

                        break;

                    case DatabaseStatus.AutoClosed:

                    case DatabaseStatus.Inaccessible:

                    case DatabaseStatus.Recovering:

                    case DatabaseStatus.RecoveryPending:

                    case DatabaseStatus.Restoring:

                    case DatabaseStatus.Shutdown:

                    case DatabaseStatus.Standby:

                    case DatabaseStatus.Suspect:

                    default:

                        break;



                }

                // Both refreshes are needed so that Status is read again on each pass rather than
                // from the object loaded before the loop.
                s.Refresh();

                dbase.Refresh();



            } while (flag == false);



            return flag;



        }

    }

}
