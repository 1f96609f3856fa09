using System;
using Framework.Utilities.FileSystem;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;

using Framework.SqlServer;
using Framework.Utilities.Logging;
using alba.core;

namespace alba.core.tasks.SqlServer
{
	/// <summary>
	/// Job step that writes the image column of the row matched by key.columns and key.values to a
	/// file.
	/// </summary>
	public class SaveImageFieldToFile : ITask
	{
		private SqlServerTools st;

		public SaveImageFieldToFile()
		{
		}

		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			Hashtable keyvalues = new Hashtable();

			string connectionstring = PropertyHelper.GetParameterValue(parameters, "connectionstring");

			string outputfilename = parameters["filename"].ToString();
			string tablename	  = parameters["table"].ToString();
			string column		  = parameters["column"].ToString();
			string keycolumns	  = parameters["key.columns"].ToString();
			string keyvalue		  = parameters["key.values"].ToString();

			// Columns and values pair by position, and each value is passed as a parameter. Fewer
			// values than columns throws, and so does a repeated column.
			string[] columns = keycolumns.Split(',');
			
			//text key.values may be quoted as SQL literals
			string[] values = keyvalue.Split(',');
			
			for (int i=0;i < columns.Length ; i++)
			{
				keyvalues.Add(columns[i],values[i]);
			}

			using (SqlDataReader reader = GetImageData(connectionstring, tablename,column,keyvalues))
			{
				//dump the data. The target directory is created if necessary
				DumpImageToFile(reader, column, outputfilename);
			}
			
		}

		#endregion

		private SqlDataReader GetImageData(string connectionstring, string tablename, string column, Hashtable keys)
		{

			SqlServerTools st = new SqlServerTools();

			string sqlquery = "select " + column + " from " + tablename;

			// The key values go in as parameters.
			SqlCommand command = st.GetPreparedStatement2(connectionstring, sqlquery, new SqlParameter[0]);
			command.CommandText += " where " + KeyParameters.Where(keys, command);

			// Closing the reader closes the connection too.
			return command.ExecuteReader(CommandBehavior.CloseConnection);
		}

		/// <summary>
		/// Creates the target folder, then writes each matching row to the same file, so the last
		/// row wins. No rows means no file is written. Every error, including a DBNull cast, is
		/// printed to the console and rethrown, so the task fails.
		/// </summary>
		private void DumpImageToFile(SqlDataReader reader, string columnname, string outputfile)
		{
			try
			{
				//create the dir if necessary
				string dir=Path.GetDirectoryName(outputfile);

				FileSystemHelper.CreateDirectory(dir);

				//dump the file
				while (reader.Read())
				{
					byte[] image= (byte[])reader[columnname];
					FileStream fs = new FileStream(outputfile, FileMode.Create);
					foreach(byte b in image)
					{
						fs.WriteByte(b);
					}
					fs.Flush();
					fs.Close();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				throw;
			}
		}
		private void SaveByteArrayToFile(byte[] file, string filename)
		{
			FileStream fs = new FileStream(filename, FileMode.Create);

			foreach(byte b in file)
			{
				fs.WriteByte(b);
			}
			fs.Flush();
			fs.Close();
		}
	}
}
