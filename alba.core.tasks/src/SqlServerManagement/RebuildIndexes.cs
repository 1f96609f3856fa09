/*
 * Groups several SQL Server maintenance tasks built on SMO. Each task connects with a server name,
 * SQL login and password taken from its parameters, and each creates its own Server object, so no
 * state is shared between them. The tasks cover rebuilding indexes, updating statistics,
 * refreshing the view collection, detaching a database and checking whether one is attached. They
 * also cover granting a login access to databases and roles, creating a server login, and setting
 * an instance's TCP port. Only the attachment check publishes a result, as a global property.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Collections;
using Framework.Utilities;
using Framework.Utilities.Logging;
using alba.core;
using Framework.SqlServer;

using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace alba.core.tasks.SqlServerManagement
{
	/// <summary>
	/// Rebuilds every index of every table in one database, one table at a time. A database name
	/// that is not found stops the task before any rebuild.
	/// </summary>
	public class RebuildIndexes : ITask
	{
		/// <summary>
		/// The connection logs in with the userid and password parameters.
		/// </summary>
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string server		=   PropertyHelper.GetParameterValue(parameters, "server", true);
			string userid		=   PropertyHelper.GetParameterValue(parameters, "userid", true);
			string password		=   PropertyHelper.GetParameterValue(parameters, "password", true);
			string database		=   PropertyHelper.GetParameterValue(parameters, "database", true);
			
			Server s  = new Server(new ServerConnection(server, userid, password));

			// The database name is used as given; the indexer gives null for a database that is not
			// there.
			Database db		 =  s.Databases[database];
			if (db == null)
			{
				throw new ApplicationException("Database " + database + " does not exist!");
			}

			// Rebuilds run one index at a time in collection order. An exception from any rebuild
			// ends the task, leaving earlier tables rebuilt and later ones untouched.
			foreach (Table table in db.Tables)
			{
				DefaultLogger.WriteDebug("Rebuilding indexes for table " + table.Name);
				foreach (Index idx in table.Indexes)
				{
					idx.Rebuild();
				}
			}
		}
	}

	/// <summary>
	/// Updates index statistics for the database given in the name parameter, not database. An
	/// unknown name makes the indexer return null, and the call then throws a
	/// NullReferenceException.
	/// </summary>
	public class UpdateIndexStatistics : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string server		=   PropertyHelper.GetParameterValue(parameters, "server", true);
			string userid		=   PropertyHelper.GetParameterValue(parameters, "userid", true);
			string password		=   PropertyHelper.GetParameterValue(parameters, "password", true);
			string name			=   PropertyHelper.GetParameterValue(parameters, "name", true);

			Server s  = new Server(new ServerConnection(server, userid, password));
			s.Databases[name].UpdateIndexStatistics();
		}
	}

	/// <summary>
	/// Calls Refresh on the Views collection of the database given in the name parameter. As with
	/// the statistics task, an unknown name yields null from the indexer.
	/// </summary>
	public class RefreshViews : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string server		=   PropertyHelper.GetParameterValue(parameters, "server", true);
			string userid		=   PropertyHelper.GetParameterValue(parameters, "userid", true);
			string password		=   PropertyHelper.GetParameterValue(parameters, "password", true);
			string name			=   PropertyHelper.GetParameterValue(parameters, "name", true);

			Server s  = new Server(new ServerConnection(server, userid, password));
			s.Databases[name].Views.Refresh();
		}
	}

	/// <summary>
	/// Detaches a database, by default first forcing other sessions off it. A database that is not
	/// attached is only logged. The forcedetach and throwException values are compared as exact
	/// strings: only "false" turns forcing off and only "true" turns rethrowing on, so values such
	/// as "False" or "yes" keep the defaults.
	/// </summary>
	public class DetachDatabase : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			bool throwException = false;
			bool forceDetach = true;
			string server		=   PropertyHelper.GetParameterValue(parameters, "server", true);
			string userid		=   PropertyHelper.GetParameterValue(parameters, "userid", true);
			string password		=   PropertyHelper.GetParameterValue(parameters, "password", true);
			string name			=   PropertyHelper.GetParameterValue(parameters, "name", true);
			string forcedetach	=   PropertyHelper.GetParameterValue(parameters, "forcedetach", "true");
			string ithrow		=   PropertyHelper.GetParameterValue(parameters, "throwException", "false");

			if (ithrow == "true")
			{
				throwException = true;
			}

			if (forcedetach == "false")
			{
				forceDetach = false;
			}

			Server s  = new Server(new ServerConnection(server, userid, password));

			try
			{
				if (s.Databases.Contains(name))
				{
					if (forceDetach)
					{// kill the processes accessing the database to be detached
						Database db = s.Databases[name];

						DefaultLogger.WriteDebug("Killing all ongoing processes on database " + name);
						// Sessions are killed first, and then single-user access is set on the
						// local Database object. That setting reaches the server only when Alter
						// runs below.
						s.KillAllProcesses(name);

						DefaultLogger.WriteDebug("Restricting access to database " + name + " to single user.");
						db.DatabaseOptions.UserAccess = DatabaseUserAccess.Single;

						try
						{
							// pending transactions may remain, so they are rolled back immediately
							DefaultLogger.WriteDebug("Any ongoing transactions will be rollbacked immediately.");
							db.Alter(TerminationClause.RollbackTransactionsImmediately);
						}
						catch (Exception)
						{
							// A failed Alter is only warned about, and the detach is still
							// attempted.
							DefaultLogger.WriteWarning("Could not alter database " + name);
						}
					}

					// The second argument false tells SMO not to update statistics before
					// detaching.
					s.DetachDatabase(name, false);
					DefaultLogger.WriteInformation("Database " + name + " successfully detached.");
				}
				else
				{
					DefaultLogger.WriteDebug("Database " + name + " is not attached and no attempt to detach it will be executed!");
				}
			}
			catch (SqlServerManagementException smex)
			{
				// When throwException is not "true", every failure ends as a warning and Start
				// returns normally. This applies to SMO management exceptions and to all other
				// exceptions.
				if (throwException)
				{
					throw smex;
				}
				else
				{
					DefaultLogger.WriteWarning("Detach of database" + name + " failed.", smex);
				}
			}
			catch (Exception ex)
			{
				if (throwException)
				{
					throw ex;
				}
				else
				{
					DefaultLogger.WriteWarning("Detach of database" + name + " failed.", ex);
				}
			}
		}
	}

	/// <summary>
	/// Writes "true" or "false" into the global property named by output.value, depending on
	/// whether the server's database collection contains the name given in database. For example,
	/// an attached database "Sales" with output.value "db.attached" sets db.attached to "true".
	/// </summary>
	public class IsDatabaseAttached : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string server		=   PropertyHelper.GetParameterValue(parameters, "server", true);
			string userid		=   PropertyHelper.GetParameterValue(parameters, "userid", true);
			string password		=   PropertyHelper.GetParameterValue(parameters, "password", true);
			string name			=   PropertyHelper.GetParameterValue(parameters, "database", true);
			string returnValue  =   PropertyHelper.GetParameterValue(parameters, "output.value");

			Server s  = new Server(new ServerConnection(server, userid, password));

			if (s.Databases.Contains(name))
			{
				GlobalProperties.AddProperty(returnValue, "true");
			}
			else
			{
				GlobalProperties.AddProperty(returnValue, "false");
			}
		}
	}

	/// <summary>
	/// Grants CONNECT SQL on the server to login.name. Then, for each name in the comma-separated
	/// database.list, it ensures a database user of that name mapped to the login exists and adds
	/// it to every role in role.list. Splitting keeps spaces, so "Sales, Hr" yields "Sales" and "
	/// Hr". A database name that is not found makes the indexer return null, and the task stops at
	/// the Users lookup.
	/// </summary>
	public class AddDatabaseUser : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			User user = null;
			string server		=   PropertyHelper.GetParameterValue(parameters, "server", true);
			string userid		=   PropertyHelper.GetParameterValue(parameters, "userid", true);
			string password		=   PropertyHelper.GetParameterValue(parameters, "password", true);
			string login		=   PropertyHelper.GetParameterValue(parameters, "login.name");
			string databases	=   PropertyHelper.GetParameterValue(parameters, "database.list", true);
			string roles		=   PropertyHelper.GetParameterValue(parameters, "role.list", true);
			string[] dbRoles	=  roles.Split(",".ToCharArray());
			string[] dbs		=  databases.Split(",".ToCharArray());

			Server s  = new Server(new ServerConnection(server, userid, password));

			ServerPermissionSet permissionSet = new ServerPermissionSet();
			permissionSet.Add(ServerPermission.ConnectSql);
			s.Grant(permissionSet, login);

			foreach (string database in dbs)
			{
				Database db = s.Databases[database];
				// An existing user is reused rather than recreated, so running the task again only
				// adds roles again.
				if (!db.Users.Contains(login))
				{
					user = new User(db, login);
					user.Login = login;
					user.Create();
					DefaultLogger.WriteInformation("User " + login + " added to database " + database);
				}
				else
				{
					user = db.Users[login];
					DefaultLogger.WriteInformation("User " + login + " was already a user in database " + database);
				}

				foreach (string role in dbRoles)
				{
					user.AddToRole(role);
					DefaultLogger.WriteInformation("User " + login + " added to role " + role + " in database " + database);
				}
			}
		}
	}

	/// <summary>
	/// Creates a SQL Server login with default database master and the password from login.password
	/// when no login of that name exists. An existing login is reused with its password left
	/// unchanged. In both cases the login is added to every server role in the comma-separated
	/// role.list.
	/// </summary>
	public class AddLogin : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			Login newLogin		= null;
			string server		=   PropertyHelper.GetParameterValue(parameters, "server", true);
			string userid		=   PropertyHelper.GetParameterValue(parameters, "userid", true);
			string password		=   PropertyHelper.GetParameterValue(parameters, "password", true);
			string roles		=   PropertyHelper.GetParameterValue(parameters, "role.list", true);
			string login		=   PropertyHelper.GetParameterValue(parameters, "login.name");
			string loginPassw	=   PropertyHelper.GetParameterValue(parameters, "login.password");
			
			string[] dbRoles	=  roles.Split(",".ToCharArray());
			Server s = new Server(new ServerConnection(server, userid, password));

			if (!s.Logins.Contains(login))
			{
				newLogin = new Login(s, login);
				newLogin.DefaultDatabase = "master";
				newLogin.LoginType = LoginType.SqlLogin;
				newLogin.Create(loginPassw);
				DefaultLogger.WriteInformation("Login " + login + " added to server.");
			}
			else
			{
				newLogin = s.Logins[login];
				DefaultLogger.WriteInformation("Login " + login + " already exist!");
			}

			foreach (string role in dbRoles)
			{
				newLogin.AddToRole(role);
				DefaultLogger.WriteInformation("Login " + login + " added to role " + role);
			}
		}
	}

	/// <summary>
	/// Enables the TCP protocol of a named instance through the SMO WMI provider on server.name,
	/// and sets a fixed port on the IPAll entry.
	/// </summary>
	public class SetSqlServerTcpPort : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string connectionString		=   PropertyHelper.GetParameterValue(parameters, "connectionstring", true);
			string instanceName			=   PropertyHelper.GetParameterValue(parameters, "instance.name", true);
			string serverName			=   PropertyHelper.GetParameterValue(parameters, "server.name", true);
			string tcpPort				=   PropertyHelper.GetParameterValue(parameters, "tcp.port", true);

			Server s = new Server();
			s.ConnectionContext.ConnectionString = connectionString;
			
			Microsoft.SqlServer.Management.Smo.Wmi.ManagedComputer mc =
				new Microsoft.SqlServer.Management.Smo.Wmi.ManagedComputer(serverName);

			// ServerInstances is keyed by instance name, for example MSSQLSERVER for a default
			// instance.
			Microsoft.SqlServer.Management.Smo.Wmi.ServerInstance si = 
				mc.ServerInstances[instanceName];

			Microsoft.SqlServer.Management.Smo.Wmi.ServerProtocol prot = 
				si.ServerProtocols["Tcp"];

			prot.IsEnabled = true;

			// Set the IPAll TCP port, disable dynamic ports and save the changes.
			prot.IPAddresses["IpAll"].IPAddressProperties["TcpPort"].Value = tcpPort;
			prot.IPAddresses["IpAll"].IPAddressProperties["TcpDynamicPorts"].Value = "0";
			// Alter writes the protocol and address settings through WMI. SQL Server applies new
			// port settings only after the service restarts, and this task does not restart it.
			prot.Alter();
		}
	}

}
