using System.Data.SqlClient;
using System.Collections;
using Framework.Utilities.Logging;
using alba.core;

namespace alba.core.tasks.SqlServer
{
	public class Execute : ITask
	{

		#region ITask Members

		/// <summary>
		/// Runs one SQL command and publishes the affected-row count as the global property
		/// alba.records.affected.
		/// </summary>
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string TSQLStatement ;
			int timeout ;
			string connectionstring ;
		
			// get command parameters 
			TSQLStatement = PropertyHelper.GetParameterValue(parameters, "command")  ;
			// The timeout is in seconds and is required. A missing or non-numeric value throws
			// before any connection is opened.
			timeout = int.Parse(parameters["timeout"].ToString())  ;
			connectionstring = PropertyHelper.GetParameterValue(parameters, "connectionstring");
			
			int recordsAffected;
			// The connection and the command are closed when the command ends or throws.
			using (SqlConnection cn = new SqlConnection(connectionstring))
			{
				cn.Open();
		
				using (SqlCommand cm = new SqlCommand(TSQLStatement, cn))
				{
					cm.CommandTimeout = timeout;

					// ExecuteNonQuery returns -1 for statements that report no row count, such as
					// DDL, and that -1 is stored as it is.
					recordsAffected = cm.ExecuteNonQuery()  ;
				}
			}

			//save the number of affected records in agent properties
			GlobalProperties.AddProperty("alba.records.affected", recordsAffected.ToString() );
		}

		#endregion
	}
}
