/*
 * Sets boolean options on the SMO DatabaseOptions of database name from parameters whose keys
 * contain "DatabaseOptions.", matching the rest of the key to a property by reflection. Each
 * option found is assigned and sent with Alter; unknown names are logged as warnings and skipped.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Reflection;
using alba.core;
using Framework.Utilities.Logging;

using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace alba.core.tasks.SqlServerManagement
{
	public class SetDatabaseOptions : ITask
	{
	
		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			Hashtable options = new Hashtable();
			
			string server = PropertyHelper.GetParameterValue(parameters, "server",true);
			string userid = PropertyHelper.GetParameterValue(parameters, "userid",true);
			string password = PropertyHelper.GetParameterValue(parameters, "password",true);
			string name = PropertyHelper.GetParameterValue(parameters, "name",true);

			foreach (DictionaryEntry de in parameters)
			{
				string strKey = de.Key.ToString();
				if (strKey.IndexOf("DatabaseOptions.") > -1)
				{
					// The option name is everything after the first dot, so
					// "DatabaseOptions.AutoShrink" gives "AutoShrink", while
					// "x.DatabaseOptions.AutoShrink" gives "DatabaseOptions.AutoShrink", which
					// matches no property.
					int pos=strKey.IndexOf(".") + 1;
					options.Add(strKey.Substring(pos,strKey.Length - pos),de.Value);
				}
			}

			ServerConnection sc = new ServerConnection(server, userid, password);
			Server sqlserver =new Server(sc);

			DatabaseOptions dbos = sqlserver.Databases[name].DatabaseOptions;

			Type t = dbos.GetType();

			PropertyInfo pi = null;

			foreach (DictionaryEntry de in options)
			{
				pi = t.GetProperty(de.Key.ToString());
				if (pi != null)
				{
					// A value other than true or false, in any case, throws FormatException, and a
					// property that is not boolean throws in SetValue.
					pi.SetValue(dbos,Convert.ToBoolean(de.Value.ToString()),null);
					sqlserver.Databases[name].Alter();

					DefaultLogger.WriteInformation("Set DatabaseOptions." + de.Key + " = " + de.Value.ToString());
				}
				else
				{
					DefaultLogger.WriteWarning("Database option " + de.Key + " does not exist!");
				}
			}

		}

		#endregion
	}
}
