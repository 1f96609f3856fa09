using System;
using Framework.Utilities.FileSystem;
using System.Collections;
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

			// Columns and values pair by position, and values go into the SQL text as they are.
			// Fewer values than columns throws, and so does a repeated column.
			string[] columns = keycolumns.Split(Convert.ToChar(","));
			
			//key.values have to be quoted
			string[] values = keyvalue.Split(Convert.ToChar(","));
			
			for (int i=0;i < columns.Length ; i++)
			{
				keyvalues.Add(columns[i],values[i]);
			}

			SqlDataReader reader = GetImageData(connectionstring, tablename,column,keyvalues);
			
			//dump the data. The target directory is created if necessary
			DumpImageToFile(reader, column, outputfilename);
			
		}

		#endregion

		private SqlDataReader GetImageData(string connectionstring, string tablename, string column, Hashtable keys)
		{

			SqlServerTools st = new SqlServerTools();

			string sqlquery = "select " + column + " from " + tablename;

			sqlquery += " where ";
			foreach (DictionaryEntry de in keys)
			{
				sqlquery += " " + de.Key.ToString() + "=" + de.Value.ToString() + " ";
				sqlquery += "AND";
			}

			// Removes the last " AND". For one key, "select c from t where  id=1 AND" becomes
			// "select c from t where  id=1".
			sqlquery = sqlquery.Substring(0,sqlquery.Length-4);

			return st.ExecuteReader(connectionstring,sqlquery);
		}

		/// <summary>
		/// Creates the target folder, then writes each matching row to the same file, so the last
		/// row wins. No rows means no file is written. Every error, including a DBNull cast, is
		/// only printed to the console and is not rethrown.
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
					byte[] arr1= (byte[])reader[columnname];
					FileStream fs = new FileStream(outputfile, FileMode.Create);
					foreach(byte b in arr1)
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
