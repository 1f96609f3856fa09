using System;
using Framework.Utilities.Logging;

namespace alba.core
{
	/// <summary>
	/// Summary description for XMLPropertyHelper.
	/// </summary>
	public class PropertyHelper
	{
		/// <summary>
		/// Any lookup failure, including a missing key whose value is null, counts as not found.
		/// </summary>
		public static string GetParameterValue(System.Collections.Hashtable list, string key, bool throwOnNotFound)
		{
			//helper class to find a certain value in supplied parameter list
			try
			{
				string retVal = list[key].ToString();				
				return retVal;
			}
			catch(System.Exception)
			{
				if(throwOnNotFound)
				{
                    throw new System.ApplicationException("parameter or property " + key + " was expected but not found!");
				}
				return string.Empty;
			}
		}
		public static string GetParameterValue(System.Collections.Hashtable list, string key, string defaultvalue)
		{
			//helper class to find a certain value in supplied parameter list
			string retVal = GetParameterValue(list, key, false);
			// A stored empty string is treated like a missing key and replaced by the default.
			if(retVal == string.Empty)
			{
				return defaultvalue;
			}
			return retVal;
            
		}
		public static string GetParameterValue(System.Collections.Hashtable list, string key)
		{
			//helper class to find a certain value in supplied parameter list
			string retVal = GetParameterValue(list, key, true);
			return retVal;
            
		}
	}
}
