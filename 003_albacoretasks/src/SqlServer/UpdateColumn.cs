using System;
using Framework.SqlServer;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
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
			// = 2. Values go into the SQL text as they are. Fewer values than columns throws
			// IndexOutOfRangeException, and a repeated column throws in Hashtable.Add.
			string[] columns = keycolumns.Split(Convert.ToChar(","));
			
			//key.values have to be quoted
			string[] values = keyvalue.Split(Convert.ToChar(","));
			
			for (int i=0;i < columns.Length ; i++)
			{
				keyvalues.Add(columns[i],values[i]);
			}
			
			UpdateData2(connectionstring, tablename, column, data, keyvalues);
		}

		#endregion


		private void UpdateData2(string Connectionstring, string tablename, string column, string data, Hashtable keys)
		{
			// build update query
			string sqlquery = "UPDATE " + tablename;

			string sqlvalues = "";

			sqlquery += " SET " + column + " = @data";

			sqlquery += " WHERE ";
			// Hashtable order is not fixed, so the AND terms may come in any order. The result is
			// the same either way.
			foreach (DictionaryEntry de in keys)
			{
				sqlquery += sqlvalues;
				sqlquery += de.Key.ToString() + " = " + de.Value.ToString();
				sqlvalues= " AND ";
			}

			// Create the prepared statement (note: use named parameters)
			SqlParameter[] parameters = new SqlParameter[1];
			// Only the new column value is sent as a parameter, typed as image.
			parameters[0] = new SqlParameter("@data", SqlDbType.Image);
			parameters[0].Value=data;

			SqlCommand statement = st.GetPreparedStatement2(Connectionstring ,sqlquery, parameters);

			int retValue = statement.ExecuteNonQuery();
			
		}
		
	}
}
