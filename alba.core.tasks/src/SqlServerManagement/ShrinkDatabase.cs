/*
 * Shrinks the database name on server through SMO with ShrinkMethod.TruncateOnly, which releases
 * unused space at the end of the files without moving pages; the target percentage 0 is ignored
 * under that method.
 */
using System.Collections;

using alba.core;

using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace alba.core.tasks.SqlServerManagement
{
	/// <summary>
	/// Summary description for ShrinkDatabase.
	/// </summary>
	public class ShrinkDatabase : ITask
	{

		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			string server = PropertyHelper.GetParameterValue(parameters, "server",true);
			string userid = PropertyHelper.GetParameterValue(parameters, "userid",true);
			string password = PropertyHelper.GetParameterValue(parameters, "password",true);
			string name = PropertyHelper.GetParameterValue(parameters, "name",true);

			ServerConnection sc = new ServerConnection(server, userid, password);
			Server sqlserver =new Server(sc);
			
			sqlserver.Databases[name].Shrink(0, ShrinkMethod.TruncateOnly);

		}

		#endregion
	}
}
