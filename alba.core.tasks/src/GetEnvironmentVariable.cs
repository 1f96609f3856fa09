/*
 * Reads the environment variable named by environment.variable and stores its value as a global
 * property under the name given in return.value. Both keys are read straight from the hashtable,
 * so both must be present.
 */
using System;
using System.Collections;
using Framework.Utilities;

namespace alba.core.tasks
{
	public class GetEnvironmentVariable : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string variable = string.Empty;
			string envName	= parameters["environment.variable"].ToString();
			string retValue = parameters["return.value"].ToString();

			try
			{
				variable = Environment.GetEnvironmentVariable(envName);
				GlobalProperties.AddProperty(retValue, variable);
			}
			catch (Exception e)
			{
				throw e;
			}
		}
	}
}
