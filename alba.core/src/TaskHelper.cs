/*
 * Static helpers: a shared key-to-string store, XML element and attribute readers with optional
 * defaults, and a walk through nested Hashtables by a key path.
 */
using System;
using System.Collections;
using System.Xml;

namespace alba.core
{
	public class TaskHelper
	{
		public static Hashtable Updateable=new Hashtable();
		
		public static void SetUpdateValue(string key, string val)
		{
			// Remove ignores a missing key, and removing first keeps Add from throwing on an
			// existing one.
			Updateable.Remove(key);
			Updateable.Add(key,val);
		}

		public static string GetUpdateValue(string key)
		{
			// An unknown key yields null and so a NullReferenceException.
			return Updateable[key].ToString();
		}
		
		internal static string GetElementValue(XmlNode item,string ElementName,string DefaultValue)
		{
			try
			{
				string result=item.SelectSingleNode("./"+ElementName).InnerText;
				return result;
			}
			catch(Exception E)
			{
				// Any failure, including a missing node, returns the default; a null default turns
				// it into an ApplicationException naming the element.
				if(DefaultValue!=null)
					return DefaultValue;
				throw new ApplicationException("Element "+ElementName+" is missing!",E);
			}
		}

		internal static string GetAttributeValue(XmlNode item,string AttributeName,string DefaultValue)
		{
			try
			{
				string result=item.Attributes.GetNamedItem(AttributeName).Value;
				return result;
			}
			catch(Exception E)
			{
				// As with elements, a null default makes the attribute required.
				if(DefaultValue!=null)
					return DefaultValue;
				throw new ApplicationException("Attribute "+AttributeName+" is missing!",E);
			}
		}
		
		public static string GetPropertyValue(Hashtable properties,params string[] parameters)
		{
			// Keys ("db","conn","host") read properties["db"]["conn"]["host"]; every key but the
			// last must lead to a nested Hashtable.
			if(parameters.Length==1) return properties[parameters[0]].ToString();
			Hashtable working=properties;
			for(int i=0;i<=parameters.Length-2;i++)
			{
				working=TaskHelper.GetHashtable(working,parameters[i]);
			}
			return working[parameters[parameters.Length-1]].ToString();
		}

		private static Hashtable GetHashtable(Hashtable properties,string parameter)
		{
			Hashtable result=(Hashtable)properties[parameter]; 
			return result;
		}
	}
}
