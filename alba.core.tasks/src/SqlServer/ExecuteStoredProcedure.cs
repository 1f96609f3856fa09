/*
 * Calls the stored procedure named by sp.name with parameters built from sp.parameter.1,
 * sp.parameter.2 and so on, and, when returns.records is "true", writes the returned rows to an
 * XML file at output.filename. Start counts the numbered parameters, parses each into a
 * SqlParameter and hands the array to ExecuteSP. ExecuteSP opens a connection through
 * GetConnection and either runs a non-query or passes a reader to ReaderToFile. ReaderToFile opens
 * the writer with InitWriter, adds one record per row through AddXmlRecord and ends the file in
 * CloseWriter, all sharing mXmlWriter and mOutputFile.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

using Framework.Utilities.Logging;
using Framework.Utilities.FileSystem;
using alba.core;


namespace alba.core.tasks.SqlServer
{
	public class ExecuteStoredProcedure: ITask
	{
		/// <summary>
		/// Set in Start and read by InitWriter and CloseWriter.
		/// </summary>
		string mOutputFile=string.Empty;

		/// <summary>
		/// Stays null if InitWriter fails before creating the writer, which is what CloseWriter
		/// checks.
		/// </summary>
		XmlWriter mXmlWriter;

		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			bool doNext=true;

			//as parameters names are sequential and start with 1, a simple way to determine the number of parameters is to count them
			int pCounter=0;

			bool bReturnsRecords=false;

			string connectionstring = PropertyHelper.GetParameterValue(parameters, "connectionstring");
			string returnsRecords = PropertyHelper.GetParameterValue(parameters, "returns.records", "false");
			
			if (returnsRecords == "true") bReturnsRecords=true;
			
			
			string spname=parameters["sp.name"].ToString();

			mOutputFile = PropertyHelper.GetParameterValue(parameters, "output.filename","");

			//count the parameters
			string p="";
			while (doNext)
			{
				// Counting stops at the first gap: with sp.parameter.1 and sp.parameter.3 set but
				// not 2, pCounter ends at 1 and parameter 3 is never read.
				p = PropertyHelper.GetParameterValue(parameters, "sp.parameter." + (pCounter+1).ToString(), "");
				if (p=="")
				{
					doNext=false;
				}
				else
				{
					pCounter++;
				}
			}

			if (pCounter > 0)
			{
				//create and populate a parameters array
				SqlParameter[] pArray = new SqlParameter[pCounter];

				for (int i=0;i< pCounter;i++)
				{
					p = PropertyHelper.GetParameterValue(parameters, "sp.parameter." + (i+1).ToString(), "");

					// A definition is a semicolon-separated list of key=value pairs, e.g.
					// "parametername=@id;sqldbtype=int;value=5" gives parameter @id of type Int
					// with the string value "5".
					string[] arr= p.Split(";".ToCharArray());

					SqlParameter sp = new SqlParameter();
					
					foreach(string pDefinition in arr)
					{
						// A value containing '=' is cut at that character, and an empty segment
						// such as the one after a trailing ';' matches no case and is ignored.
						string[] arrparam= pDefinition.Split("=".ToCharArray());

						// Keys are matched case-insensitively; unknown keys are skipped.
						string val= arrparam[0].ToLower();

						switch (val)
						{
							case "parametername":
								sp.ParameterName = arrparam[1];
								break;
							case "sqldbtype":
								// The type name is parsed case-insensitively, so "varchar" and
								// "VarChar" both work; an unknown name throws ArgumentException.
								sp.SqlDbType = (SqlDbType)Enum.Parse(typeof(SqlDbType),arrparam[1], true);
								break;
							case "length":
								sp.Size = int.Parse(arrparam[1]);
								break;
							case "value":
								// The value is always assigned as a string and is converted to the
								// declared SqlDbType when the command runs.
								sp.Value = arrparam[1];
								break;
						}
					}
					
					//add parameter to the sqlparameter array
					pArray[i] = sp;

				}

				ExecuteSP(connectionstring, spname, pArray, bReturnsRecords);
			}
			else
			{
				// With no parameters ExecuteSP receives null and adds none.
				ExecuteSP(connectionstring, spname, null, bReturnsRecords);
			}
		}

		#endregion

		/// <summary>
		/// Makes up to four attempts in all, the first plus NumberOfRetries retries, with no pause
		/// between them. Only SqlException is retried and the fourth failure is rethrown. The
		/// caller owns the open connection it returns.
		/// </summary>
		private SqlConnection GetConnection(string connectionstring)
		{
			
			int NumberOfRetries=3;
			int retries=0;

			while (true)
			{
				try
				{
					SqlConnection cn = new SqlConnection(connectionstring);
					cn.Open();
					return cn;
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

		private void ExecuteSP(string connectionstring, string spname, SqlParameter[] parameters, bool ReturnsRecords)
		{
			SqlConnection cn= GetConnection(connectionstring);

			SqlCommand cm = new SqlCommand(spname, cn);

			cm.CommandType = CommandType.StoredProcedure;

			// A CommandTimeout of 0 means no time limit on the client side.
			cm.CommandTimeout=0;

			if (parameters != null)
			{
				foreach (SqlParameter p in parameters)
				{
					cm.Parameters.Add(p);
				}
			}	

			// Otherwise the procedure runs with ExecuteNonQuery and the connection is closed right
			// after.
			if (ReturnsRecords)
			{
				// Closing the reader closes the connection too.
				using (SqlDataReader r = cm.ExecuteReader(CommandBehavior.CloseConnection))
				{
					ReaderToFile(r);
				}
			}
			else
			{
				cm.ExecuteNonQuery();
				cm.Connection.Close();
				cm = null; 
			}
		}

		/// <summary>
		/// Creates the output file's directory, then opens a UTF-8 XmlTextWriter, which creates or
		/// overwrites the file, and writes the declaration with standalone="yes" and the opening
		/// &lt;records&gt; element.
		/// </summary>
		private void InitWriter()
		{
			try
			{

				FileSystemHelper.CreateDirectory(Path.GetDirectoryName(mOutputFile));

				XmlWriterSettings wsettings = new XmlWriterSettings();
				wsettings.Indent = true;
				wsettings.IndentChars="     ";
					
				mXmlWriter = new XmlTextWriter(mOutputFile, Encoding.UTF8);
				mXmlWriter.WriteStartDocument(true);
				mXmlWriter.WriteStartElement("records");
				
				
			}
			catch (Exception e)
			{
				throw e;
			}

		}

		/// <summary>
		/// Ends &lt;records&gt; and the document, flushes, closes the file and logs its path; it
		/// does nothing when the writer was never created, so ReaderToFile can call it from
		/// finally.
		/// </summary>
		private void CloseWriter()
		{
			if (mXmlWriter != null)
			{
				mXmlWriter.WriteEndElement();
				mXmlWriter.WriteEndDocument();
				mXmlWriter.Flush();
				mXmlWriter.Close();

				DefaultLogger.WriteInformation("Returned records saved in file " + mOutputFile);
			}
		}
		
		/// <summary>
		/// The reader must already be positioned on a row by Read.
		/// </summary>
		private void AddXmlRecord(SqlDataReader r)
		{
			mXmlWriter.WriteStartElement("record");

			for (int i=0;i < r.FieldCount;i++)
			{
				string columnValue = string.Empty;
				
				columnValue = r[i].ToString();
				// DBNull is written as the text VALUE_MISSING, so NULL and an empty string stay
				// apart in the file.
				if (r[i] == System.DBNull.Value) 
				{
					columnValue = "VALUE_MISSING";
				} 
				else 
				{
					columnValue = r[i].ToString();
				}
				
				// Each row becomes one <record> element with one child element per column, named
				// after that column.
				// A column without a name, such as an expression with no alias, is named column1,
				// column2 and so on by its position.
				mXmlWriter.WriteElementString(r.GetName(i) == "" ? "column" + (i+1) : r.GetName(i), columnValue);

			}
			mXmlWriter.WriteEndElement();

		}

		/// <summary>
		/// CloseWriter runs in finally, so the writer is finished and closed when reading fails,
		/// and the exception still propagates. A result with no rows gives a file holding an empty
		/// &lt;records&gt; element.
		/// </summary>
		private void ReaderToFile(SqlDataReader reader)
		{
			string strHeader = string.Empty;

			string strFile = string.Empty;

			try
			{
				
				InitWriter();

				string strLine= string.Empty;

				//build the header line
				for (int i=0;i < reader.FieldCount;i++)
				{
					strHeader = strHeader + reader.GetName(i) + "\t" ;
				}

				while (reader.Read())
				{
					AddXmlRecord(reader);
				}

			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				CloseWriter();
			}
		}
	}
}
