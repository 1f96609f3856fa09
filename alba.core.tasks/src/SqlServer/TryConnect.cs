/*
 * Checks that connectionstring can be opened, retrying only on SqlException with no delay: up to
 * four attempts, one plus three retries, after which the last SqlException is rethrown and the
 * task fails. A successful open is closed at once.
 */
using System.Collections;
using System.Data.SqlClient;
using Framework.Utilities.Logging;
using alba.core;

namespace alba.core.tasks.SqlServer
{
	public class TryConnect: ITask
	{

		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			int NumberOfRetries=3;
			int retries=0;

			
			string connectionstring = PropertyHelper.GetParameterValue(parameters, "connectionstring");
			
			while (true)
			{
				try
				{
					SqlConnection cn = new SqlConnection(connectionstring);
					cn.Open();
					cn.Close();
					return;
				}
				catch (SqlException e)
				{
					if (retries == NumberOfRetries)
					{
						throw e;
					}
					retries = retries + 1;
				}
			}
		}

		#endregion
	}
}
