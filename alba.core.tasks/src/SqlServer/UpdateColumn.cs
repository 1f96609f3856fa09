using System;
using Framework.SqlServer;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Framework.Utilities.Logging;
using alba.core;

namespace alba.core.tasks.SqlServer
{
	/// <summary>
	/// Job step that writes data into one image column of the rows matched by key.columns and
	/// key.values.
	/// </summary>
	public class UpdateColumn : ITask
	{
		private SqlServerTools st;

		public UpdateColumn()
		{
		}

		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			st = new Framework.SqlServer.SqlServerTools();

			Hashtable keyvalues = new Hashtable();

			string connectionstring = PropertyHelper.GetParameterValue(parameters, "connectionstring");

			string tablename = parameters["table"].ToString();
			string column    = parameters["column"].ToString();
			string data      = parameters["data"].ToString();
			string keycolumns = parameters["key.columns"].ToString();
			string keyvalue  = parameters["key.values"].ToString();

			// Columns and values pair by position, so "id,ver" with "'a',2" gives id = 'a' AND ver
			// = 2. Each value is passed as a parameter. Fewer values than columns throws
			// IndexOutOfRangeException, and a repeated column throws in Hashtable.Add.
			string[] columns = keycolumns.Split(',');
			
			//text key.values may be quoted as SQL literals
			string[] values = keyvalue.Split(',');
			
			for (int i=0;i < columns.Length ; i++)
			{
				keyvalues.Add(columns[i],values[i]);
			}
			
			UpdateData(connectionstring, tablename, column, data, keyvalues);
		}

		#endregion


		private void UpdateData(string Connectionstring, string tablename, string column, string data, Hashtable keys)
		{
			// build update query
			string sqlquery = "UPDATE " + tablename;

			sqlquery += " SET " + column + " = @data";

			// Create the prepared statement (note: use named parameters)
			SqlParameter[] parameters = new SqlParameter[1];
			// The new column value is sent as a parameter, typed as image, so the text of data goes
			// in as its UTF-8 bytes.
			parameters[0] = new SqlParameter("@data", SqlDbType.Image);
			parameters[0].Value=Encoding.UTF8.GetBytes(data);

			SqlCommand statement = st.GetPreparedStatement2(Connectionstring ,sqlquery, parameters);
			// The key values go in as parameters too. Hashtable order is not fixed, so the AND
			// terms may come in any order. The result is the same either way.
			statement.CommandText += " WHERE " + KeyParameters.Where(keys, statement);

			using (statement.Connection)
			{
				statement.ExecuteNonQuery();
			}
			
		}
		
	}
}
