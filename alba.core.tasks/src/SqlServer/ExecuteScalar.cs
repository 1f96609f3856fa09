/*
 * Runs sql against connectionstring through SqlServerTools.ExecuteScalar3 and stores the returned
 * string in the global property named by output.value. The property is cleared first and written
 * again in finally, so after a failure it holds an empty string.
 */
using System;
using System.Collections;
using alba.core;

using Framework.SqlServer;

namespace alba.core.tasks.SqlServer
{
	public class ExecuteScalar :ITask
	{

		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			Framework.SqlServer.SqlServerTools st = new Framework.SqlServer.SqlServerTools();
			string returnValue= string.Empty;

			string throwException = PropertyHelper.GetParameterValue(parameters, "throwException", "true");
			string outputValue = PropertyHelper.GetParameterValue(parameters, "output.value");

			string connectionstring = PropertyHelper.GetParameterValue(parameters, "connectionstring");
			string sql = PropertyHelper.GetParameterValue(parameters, "sql");

			try
			{
				//empty the value in the global properties
				GlobalProperties.AddProperty(outputValue, "");

				returnValue = st.ExecuteScalar3(connectionstring,sql,"");
			}
			catch (Exception err)
			{
				// throwException defaults to "true", so the error is swallowed only when the
				// parameter is set to some other text.
				if (throwException == "true")
				{
					throw err;
				}
			}
			finally
			{
				GlobalProperties.AddProperty(outputValue, returnValue);
			}
		}

		#endregion
	}
}
