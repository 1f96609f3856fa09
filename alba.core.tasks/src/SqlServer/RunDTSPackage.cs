/*
 * Runs the DTS package named by package on the local server through SqlServerTools, passing every
 * parameter whose key contains "dts." as a global variable.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using alba.core;
using Framework.SqlServer;

namespace alba.core.tasks.SqlServer
{
	public class RunDTSPackage : ITask
	{

		#region ITask Members

		public void Start(Hashtable properties, Hashtable parameters)
		{
			string packageName = PropertyHelper.GetParameterValue(parameters, "package");

			Hashtable globalVariables = new Hashtable();

			Framework.SqlServer.SqlServerTools st = new Framework.SqlServer.SqlServerTools();

			foreach (DictionaryEntry par in parameters)
			{
				int dotDelimiter = par.Key.ToString().IndexOf("dts.");

				if (dotDelimiter > -1)
				{

					//cut the first 4 characters
					string key = par.Key.ToString().Substring(dotDelimiter + 4);
					string val = par.Value.ToString();

					// The variable name is the key text after the first "dts.", so
					// "job.dts.Region" becomes "Region"; two keys with the same tail throw in
					// Hashtable.Add.
					globalVariables.Add(key, val);
				}
			}

			st.RunDTSPackageOnLocalServer(packageName, globalVariables);
		}

		#endregion
	}
}
