/*
 * Keeps one process-wide string table. AddProperty inserts or overwrites a key and logs the pair,
 * and GetProperty returns the stored value or the text VALUE_NOT_SET for an unknown key.
 */
using System;
using System.Collections;
using Framework.Utilities.Logging;

namespace alba.core
{
	public class GlobalProperties
	{
        private static Hashtable mProperties = new Hashtable();
		public static void AddProperty(string key, string val)
		{
			if(mProperties.Contains(key))
			{
				mProperties[key] = val;
		
			}
			else
			{
				mProperties.Add(key, val);
			}
			DefaultLogger.WriteInformation("Global property " + key + "=" + val);
		}
		public static string GetProperty(string key)
		{
			if(mProperties.Contains(key))
			{
				return mProperties[key].ToString();
			}
			return "VALUE_NOT_SET";
		}
	}
}
