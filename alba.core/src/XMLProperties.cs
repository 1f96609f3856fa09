/*
 * Resolves property values from an XML document under a given root element name. In a value,
 * ${...} names another property or a built-in value, %{...} an environment variable, @[...] a call
 * into alba.api.Methods, and $[...] an enumeration under enumerations/enum. The constructor copies
 * the passed-in parameters and then loads each properties/property element into one Hashtable; a
 * value that expands over a whole enumeration becomes a nested table keyed by item key.
 * EvaluateCondition, GetPropertyValue and GetParameterTable reuse the same expansion for
 * conditions and task parameters, and can bind it to one enumeration item.
 */
using System;
using System.Xml;
using Framework.Utilities;
using System.Reflection;
using System.Collections;
using Microsoft.Win32;

namespace alba.core
{
	public class XMLProperties
	{
		XmlDocument mXDoc;
		Hashtable mProperties;

		public void AddData(XmlDocument doc)
		{
		}

		private string GetEnumerationAttributeValue(string EnumTypeName)
		{
			return GetEnumerationAttributeValue(EnumTypeName, "name", "id");
		}
		/// <summary>
		/// Finds the item whose name attribute equals key and returns its AttributeName attribute;
		/// a missing item or attribute ends in a NullReferenceException.
		/// </summary>
		private string GetEnumerationAttributeValue(string EnumTypeName, string key, string AttributeName)
		{
			XmlNode member = GetEnumeration(EnumTypeName);
			XmlNode value = member.SelectSingleNode("item[@name='" + key + "']");
			string retItm = value.Attributes.GetNamedItem(AttributeName).Value.ToString();
			return retItm;
		}


		private XmlNode GetEnumeration(string name)
		{
			XmlNode member = mXDoc.SelectSingleNode("./" + mRootName + "/enumerations/enum[@name='" + name + "']");
            if(member == null)
            {
                throw new System.ApplicationException("Enumeration " + name + " does not exist!");
            }
			return member;

		}
		public System.Xml.XmlNodeList GetEnumerationItems(string name)
		{
			XmlNode member = GetEnumeration(name);
			return member.SelectNodes("item");
		}

		/// <summary>
		/// Returns the enum's orderby attribute, or an empty string when it has none.
		/// </summary>
		public string GetOrderByForEnum(string EnumName)
		{
			XmlNode member = GetEnumeration(EnumName);
			XmlNode attrib = member.Attributes.GetNamedItem("orderby"); 
			if(attrib != null)
			{
				return attrib.Value.ToString();
			}
			else
				return "";
		}

		/// <summary>
		/// Builds EnumItem objects either for the items of a named enum or, when the name contains
		/// %file%, for the files matching a path.
		/// </summary>
		public System.Collections.Generic.List<EnumItem> GetEnumItems(string EnumName, string OrderBy)
		{
			try
			{
				int i = 0;
				string parentItemName = string.Empty;
				EnumItem theItem = null;
				System.Collections.Generic.List<EnumItem> list = new System.Collections.Generic.List<EnumItem>();

				// For a name such as x%file%${dir}\*.xml, the text after the marker is expanded
				// and split into folder and pattern. Each matching full path becomes an item key,
				// with value and sequence left at zero and no sorting.
				int indexOfFile = EnumName.IndexOf("%file%");
				if(indexOfFile >= 0)
				{
					string filenameString = EnumName.Substring(indexOfFile + 6);					
					string parsed = ParseToLowest(filenameString);
					string dir = System.IO.Path.GetDirectoryName(parsed);
					string filename = System.IO.Path.GetFileName(parsed);
					foreach(string flname in System.IO.Directory.GetFiles(dir, filename))
					{
						EnumItem itm = new EnumItem();
						itm.key = flname;
						list.Add(itm);                            
					}
					return list;
				}
				XmlNode member = GetEnumeration(EnumName);
				// An explicit OrderBy wins; an empty one falls back to the enum's orderby
				// attribute.
				if (OrderBy.Equals(string.Empty))
				{
					XmlNode attrib = member.Attributes.GetNamedItem("orderby"); 
					if(attrib != null)
					{
						OrderBy = attrib.Value.ToString();
					}
				}

				XmlNodeList xlistItems = member.SelectNodes("item");
			
				foreach(XmlNode xitem in xlistItems)
				{
					theItem = new EnumItem();
					// i counts items from 1 in document order. It gives sequence, and it also
					// gives value for items without a value attribute; e.g. item A with value 7
					// followed by item B gives A value 7, sequence 1 and B value 2, sequence 2.
					i++;
					string itemkey = xitem.Attributes.GetNamedItem("key").Value.ToString();
					theItem.key = itemkey;

					XmlNode valitem = xitem.Attributes.GetNamedItem("value");
					if(valitem != null)
					{
						string itemval = valitem.Value.ToString();
						theItem.value = int.Parse(itemval);
					}
					else
					{
						theItem.value = i;
					}
					theItem.sequence = i;
					list.Add(theItem);
				}
				// An empty OrderBy or none keeps document order and leaves ParentItemName empty;
				// any other text sorts with a DynamicComparer built from it.
				if(OrderBy.Length > 0 && OrderBy != "none")
				{
					DynamicComparer<EnumItem> dc = new DynamicComparer<EnumItem>(OrderBy);
					list.Sort(new Comparison<EnumItem>(dc.Compare));

					// After sorting, each item except the first gets the key of the item before
					// it; e.g. sorted keys B, A, C give A the parent B and C the parent A.
					foreach(EnumItem itm in list)
					{
						if(parentItemName.Length > 0)
							itm.ParentItemName = parentItemName;
						parentItemName = itm.key;                        
					}
				}
				return list;
			}
			catch(System.Exception e)
			{
                throw e;
			}
		}

		/// <summary>
		/// Splits name:attr{val} into its parts; e.g. ops:code{admin} gives name ops, attribute
		/// code and value admin, while a bare ops gives attribute key and an empty value.
		/// </summary>
		private void ParseEnumNameAndAttribute(string EnumString, out string EnumName, out string AttributeName, out string AttributeValue)
		{
			AttributeValue = string.Empty;
			EnumName = EnumString;
			AttributeName = "key";
			int index = EnumString.IndexOf(":", 0);
			if(index > -1)
			{
				AttributeName = EnumString.Substring(index + 1);
				int attribindex = AttributeName.IndexOf("{", 0);
				if(attribindex > -1)
				{
					int attribindexend = AttributeName.IndexOf("}", attribindex);
                    AttributeValue = AttributeName.Substring(attribindex + 1, attribindexend - attribindex - 1);
					AttributeName = AttributeName.Substring(0, attribindex);
				}
				EnumName = EnumString.Substring(0, index);
			}
		}

		/// <summary>
		/// Joins each item's key attribute with commas; e.g. keys a, b, c give a,b,c, and an enum
		/// with no items gives an empty string.
		/// </summary>
		private string EnumToStringList(string enumname)
		{
			string retVal = string.Empty;
            XmlNodeList list = GetEnumerationItems(enumname);
           
            foreach (XmlNode xitem in list)
			{
				string key = xitem.Attributes.GetNamedItem("key").Value.ToString();
				retVal = retVal + key + ",";
			}
			if(retVal.Length > 0)
			{
				retVal = retVal.Substring(0, retVal.Length-1);
                return retVal;
			}
			return string.Empty;
		}

		/// <summary>
		/// Expands the first $[...] in val. getlist() and a fixed {key} choice replace the marker
		/// with a string and recurse for further markers. Any other form produces a table with one
		/// entry per enum item, keyed by item key, and empties retval.
		/// </summary>
		private void ReplaceEnumerations(string val, out string retval, out Hashtable rettable)
		{
			string returnValue = string.Empty;
			string enumAttribute = "key";
			string enumName = null;
			rettable = null;
			retval = val;
            
			Hashtable ht = null;
			Hashtable subHash = null;
			// Text without $[ passes through unchanged with a null table.
			int index = val.IndexOf("$[", 0);
			if(index > -1)
			{
				int end = val.IndexOf("]", index);
				enumName = val.Substring(index+2, end-index-2);
				ParseEnumNameAndAttribute(enumName, out enumName, out enumAttribute, out returnValue);

				if(enumAttribute == "getlist()")
				{
					string returnVal = EnumToStringList(enumName);
					string retVal = val.Replace(val.Substring(index, end-index+1), returnVal);

					retval = retVal;
					retVal = null;
					ReplaceEnumerations(retval, out retval, out rettable);
					return;
				}

				// With a fixed choice such as $[ops:code{admin}], the code attribute of the item
				// keyed admin replaces the marker.
				if(returnValue != string.Empty)
				{
					XmlNode itm = GetEnumeration(enumName).SelectSingleNode("item [@key='" + returnValue + "']");
					returnValue = itm.Attributes.GetNamedItem(enumAttribute).Value.ToString();
					string retVal = val.Replace(val.Substring(index, end-index+1), returnValue);
					retval = retVal;
					retVal = null;
					ReplaceEnumerations(retval, out retval, out rettable);
					return;
				}

				// Each item gets its own copy of val with the marker replaced by that item's
				// attribute; e.g. user_$[ops] over items a and b gives a table with a mapped to
				// user_a and b mapped to user_b.
				XmlNodeList list = GetEnumerationItems(enumName);
				ht = new Hashtable();
				// Two items with the same key make Hashtable.Add throw.
				foreach(XmlNode itm in list)
				{
					returnValue = itm.Attributes.GetNamedItem(enumAttribute).Value.ToString();
					string itmval = itm.Attributes.GetNamedItem("key").Value.ToString();
                    
					string retVal = val.Replace(val.Substring(index, end-index+1), returnValue);
					// A further marker naming the same enum takes the same item's attribute named
					// after its colon, or the item's key when there is no colon. A marker for a
					// different enum is expanded recursively, giving this item a nested table or a
					// string.
					int x = retVal.IndexOf("$[");
					if(x > -1)
                    
					{
						string enumKeyString = "$[" + enumName;
						x = retVal.IndexOf(enumKeyString, 0);
						string extraAttribKey = string.Empty;
						if(x > -1)
						{
							int z = retVal.IndexOf("]", x);
							extraAttribKey = retVal.Substring(x, z - x + 1);

							x = extraAttribKey.IndexOf(":", 0);
							if(x > -1)
							{
								z = extraAttribKey.IndexOf("]", x);
								returnValue = extraAttribKey.Substring(x + 1, z - x - 1);
							}
							else
								returnValue = "key";
							returnValue = itm.Attributes.GetNamedItem(returnValue).Value.ToString();
							retVal = retVal.Replace(extraAttribKey, returnValue);                            
						}          
						else
						{
							subHash = new Hashtable();
							ReplaceEnumerations(retVal, out retVal, out subHash);
						}
					}          
					// Each item stores its own table or value, so subHash is reset after use.
					if(subHash == null)
						ht.Add(itmval, retVal);
					else
						ht.Add(itmval, subHash);
					subHash = null;

				}
				retval = string.Empty;
				rettable = ht;
				return;
			}
		}

		string mRootName = string.Empty;
		/// <summary>
		/// Parameters are copied into a new table before the XML properties are added, so the
		/// caller's table is not changed. A property key that matches a parameter makes
		/// Hashtable.Add fail while loading. A null document leaves Properties null.
		/// </summary>
		public XMLProperties(System.Xml.XmlDocument xdoc, string rootname, System.Collections.Hashtable inparameters)
		{
			mXDoc = xdoc;
			mRootName = rootname;
			if(mXDoc != null)
			{
				if(inparameters != null)
				{
					mProperties = new Hashtable();
					foreach(DictionaryEntry theEntry in inparameters)
					{
						mProperties.Add(theEntry.Key, theEntry.Value);
					}
				}
				GetProperties();
			}
		}

		public Hashtable Properties
		{
			get
			{
				return mProperties;
			}
		}

		/// <summary>
		/// Reads properties in document order. A property whose condition is false is stored as an
		/// empty string. Otherwise its value is expanded, and a nested Hashtable is stored when the
		/// value spans an enumeration. Any failure is rethrown with the key being read.
		/// </summary>
		private Hashtable GetProperties()
		{
			string key = string.Empty;
			string val = string.Empty;
			string condition = string.Empty;
			bool evalCondition = true;
			if(mProperties == null)
			{
				mProperties = new Hashtable();
			}
			Hashtable itmcoll = null;
			XmlNodeList xlist = mXDoc.SelectNodes(@"./" + mRootName + @"/properties/property");
			try
			{
				foreach(XmlNode item in xlist)
				{
					key = item.InnerXml;
					val = string.Empty;
					key = item.Attributes.GetNamedItem("key").Value.ToString();
				
					val = item.Attributes.GetNamedItem("value").Value.ToString();
					XmlNode itemConditionAttrib = item.Attributes.GetNamedItem("condition");
					if(itemConditionAttrib != null)
					{
						condition = itemConditionAttrib.Value.ToString();
						evalCondition = this.EvaluateCondition(condition, string.Empty, string.Empty);
					}
					else
					{
						evalCondition = true;
						condition = string.Empty;
					}
					string retVal = string.Empty;
					if(evalCondition)
					{
						this.GetPropertyValue(val, string.Empty, string.Empty, out val, out itmcoll);
					}
					else
					{
						val = string.Empty;
						itmcoll = null;
					}

					if(itmcoll != null)
						mProperties.Add(key, itmcoll);
					else
						mProperties.Add(key, val);
				}
			}
			catch(System.Exception e)
			{
				throw new System.ApplicationException("Property " + key + "", e);
			}
			return mProperties;
		}

		/// <summary>
		/// Expands properties in the condition, then splits it on the first ' AND ', otherwise on
		/// the first ' OR ', otherwise on 'NOT ', otherwise compares the text around != or =. A
		/// condition with no operator is false. E.g. ${mode}=prod AND NOT ${x}=1 with mode prod and
		/// x 2 gives true AND NOT false, which is true.
		/// </summary>
		internal bool EvaluateCondition(string cond, string enumtable, string enumkey)
		{
            if (cond == "")
            {
                return true; 
            }
			string retValstring = null;
			Hashtable coll = new Hashtable();
			this.GetPropertyValue(cond, enumtable, enumkey, out retValstring, out coll);
			cond = retValstring;

			int index = cond.IndexOf("NOT ");
			int intAnd = cond.IndexOf(" AND ");
			int intOr = cond.IndexOf(" OR ");
			// Because AND is split before OR, a=1 OR b=1 AND c=1 is evaluated as (a=1 OR b=1) AND
			// c=1.
			if(intAnd >= 0)
			{
				string left = cond.Substring(0, intAnd);
				string right = cond.Substring(intAnd + 5);
				bool leftBool = EvaluateCondition(left, enumtable, enumkey);
				bool rightBool = EvaluateCondition(right, enumtable, enumkey);
				
				if(leftBool)
					if(rightBool)
						return true;
				return false;				
			}
			if(intOr >= 0)
			{
				string left = cond.Substring(0, intOr);
				string right = cond.Substring(intOr + 4);
				bool leftBool = EvaluateCondition(left, enumtable, enumkey);
				bool rightBool = EvaluateCondition(right, enumtable, enumkey);
				
				if(leftBool || rightBool)
					return true;
				else
					return false;				
			}
			if(index >= 0)
			{ // NOT used
				string right = cond.Substring(index + 4);
				bool rightBool = EvaluateCondition(right, enumtable, enumkey);			
				return !rightBool;
			}
			// Each side is compared exactly as written, spaces included: prod=prod is true, but
			// prod = prod compares 'prod ' with ' prod' and is false. != is tested first so that
			// it is not read as =.
			int equalsIndex = cond.IndexOf("!=");
			if(equalsIndex > -1)
			{
				string left = cond.Substring(0, equalsIndex);
				string right = cond.Substring(equalsIndex + 2);
				
				if(left != right)
					return true;
				else
					return false;
			}

			equalsIndex = cond.IndexOf("=");
			if(equalsIndex > -1)
			{
				string left = cond.Substring(0, equalsIndex);
				string right = cond.Substring(equalsIndex + 1);
				
				if(left == right)
					return true;
				else
					return false;
			}


			return false;
		}

        /// <summary>
        /// Expands one kind of marker at a time and recurses on each result. An @[...] call is
        /// handled first: its inner text is expanded, then the method name and the comma-split
        /// arguments are taken from it. ${...} properties come next, then %{...} environment
        /// variables. Any failure is wrapped together with the text being expanded.
        /// </summary>
        internal string ParseToLowest(string val)
        {
            int end = 0;
            int index = val.IndexOf("${", 0);
            string propertykey = string.Empty;

            try
            {
                {
                    int functioncallIndex = -1;
                    functioncallIndex = val.IndexOf("@[");
                    if (functioncallIndex > -1)
                    {
                        index = functioncallIndex;
                        end = val.IndexOf("]", index);
                        string replace = val.Substring(index, end - index + 1);
                        propertykey = val.Substring(index + 2, end - index - 2);

                        string callstring = ParseToLowest(propertykey);                        

                        int parindex = callstring.IndexOf("(");

                        string method = callstring.Substring(0, parindex);
                        // E.g. @[GetFileNameFromPath(C:\a\b.txt)] calls GetFileNameFromPath with
                        // one argument and is replaced by b.txt; arguments are split at every
                        // comma and are not trimmed.
                        string[] plist = callstring.Substring(parindex + 1, callstring.LastIndexOf(")") - parindex - 1).Split(",".ToCharArray());
                        propertykey = CallAlbaAPI(method, plist);
                        val = val.Replace(replace, propertykey);
                        val = ParseToLowest(val);
                        return val;
                    }
                }


                if (index > -1)
                {
                    end = val.IndexOf("}", index);
                    string replace = val.Substring(index, end - index + 1);

                    propertykey = val.Substring(index + 2, end - index - 2);

                    propertykey = GetPropertyValueFromXML(propertykey);
                    // Replace swaps every occurrence of the same marker at once, so a ${a} that
                    // appears twice is looked up once.
                    val = val.Replace(replace, propertykey);
                    val = ParseToLowest(val);
                }

                index = val.IndexOf("%{", 0);

                if (index > -1)
                {
                    end = val.IndexOf("}", index);
                    string replace = val.Substring(index, end - index + 1);

                    propertykey = val.Substring(index + 2, end - index - 2);
                    // An unset environment variable becomes the text VALUE_MISSING instead of
                    // failing.
                    propertykey = System.Environment.GetEnvironmentVariable(propertykey);
                    if (propertykey == null)
                    {
                        propertykey = "VALUE_MISSING";
                    }
                    val = val.Replace(replace, propertykey);
                    val = ParseToLowest(val);
                }

                return val;
            }
            catch(System.Exception e)
            {
                throw new System.ApplicationException("Could not evaluate parameter or property: " + val, e);
            }
           
        }

		/// <summary>
		/// Tries to get the property via the property key as key in the xml properties section
		/// if property is located there it's used, otherwise the value as passed in parameter 
		/// val is taken.
		/// </summary>
		private string GetPropertyValueFromXML(string propertykey)
		{
            // The date and time keys are stored in the properties table on first use, so later
            // expansions see the same values. The {0:u} format gives yyyy-MM-dd HH:mm:ssZ, and its
            // first 10 characters are the date.
            if (propertykey == "alba.datetime.date")
            {
                if (mProperties[propertykey] == null)
                {
                    DateTime now = DateTime.Now;
                    string nd = string.Format("{0:u}",now);
                    mProperties.Add(propertykey, nd.Substring(0,10));
                    
                }
                return mProperties[propertykey].ToString();
            }
            if (propertykey == "alba.datetime.time")
            {
                if (mProperties[propertykey] == null)
                {
                    DateTime now = DateTime.Now;
                    string nd = now.ToString("HH.mm.ss");
                    mProperties.Add(propertykey, nd);
                    
                }
                return mProperties[propertykey].ToString();
            }
            if (propertykey == "alba.runtime.dir")
            {
                return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            }
            if (propertykey == "alba.is.in.debug.mode")
            {
                return "false";
            }
            if (propertykey == "windows.folders.dotnetruntime")
            {
                return Framework.Utilities.ShellFolders.DotNetFrameworkRuntime;
            }
            
            if (propertykey == "windows.folders.desktop.allusers")
            {
                return Framework.Utilities.helper.GetSpecialFolderPath("AllUsers.Desktop");                    
            }
            
            if (propertykey == "windows.folders.appdata")
            {
                return Framework.Utilities.helper.GetSpecialFolderPath("LocalApplicationData");
            }
            if (propertykey == "windows.folders.programs.allusers")
            {
                return Framework.Utilities.helper.GetSpecialFolderPath("AllUsers.Programs");
            }

            if (propertykey == "windows.version.name")
            {
                return Framework.Utilities.helper.GetWindowsVersionName();
            }

            if (propertykey == "windows.version.major")
            {
                return System.Environment.OSVersion.Version.Major.ToString();
            }
            if (propertykey == "windows.authority.account")
            {
                return Framework.Utilities.Locals.NTAuthorityAccount();
            }
            if (propertykey == "windows.users.group.name")
            {
                return Framework.Utilities.WindowsAccount.GetName("S-1-1-0");
            }
            if (propertykey == "windows.current.user")
            {
                return System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            }
            if (propertykey == "windows.internetexplorer.fullpath")
            {
                return System.IO.Path.Combine(Framework.Utilities.Locals.InternetExplorerPath, "iexplore.exe");
            }
            if (propertykey == "windows.internetexplorer.path")
            {
                return Framework.Utilities.Locals.InternetExplorerPath;
            }

            if (propertykey.IndexOf("GetParentDirectory(") > -1)
            {
                string basedir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                string lookFor = "FindParentDirectory(";
                int argumentIndex = propertykey.IndexOf(lookFor) + lookFor.Length;
                int fileNameIndex = propertykey.IndexOf(")", argumentIndex);
                string flname = propertykey.Substring(argumentIndex + 1, fileNameIndex - argumentIndex - 1);
            }


            // root.dir keeps the text before the first backslash of the entry assembly's folder;
            // e.g. C:\tools\alba gives C:. A folder with no backslash, or one that starts with a
            // backslash, is returned whole.
            if (propertykey == "root.dir")
            {
                string basedir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                if (basedir.IndexOf(@"\") > 0)
                {
                    int intindex = basedir.IndexOf(@"\");
                    basedir = basedir.Substring(0, intindex);
                    return basedir;
                }
                else
                {
                    return basedir;
                }

            }

            // Keys are looked up first among XML properties, then among the passed-in parameters;
            // an unknown key fails as a null reference, which ParseToLowest wraps.
            XmlNode xmlNode = mXDoc.SelectSingleNode("./" + mRootName + @"/properties/property[@key='" + propertykey + "']");
            if (xmlNode == null)
            {
                return mProperties[propertykey].ToString();
            }
            if (xmlNode != null)
            {
                // A property whose condition fails is empty, as in the properties table.
                XmlNode conditionNode = xmlNode.Attributes.GetNamedItem("condition");
                if (conditionNode != null && !EvaluateCondition(conditionNode.Value, string.Empty, string.Empty))
                    return string.Empty;
                // The raw value attribute is returned, and ParseToLowest expands any markers in it
                // on its next pass.
                return xmlNode.Attributes.GetNamedItem("value").Value.ToString();
            }
            throw new System.ApplicationException("Property: " + propertykey + " not found!");
        }

		/// <summary>
		/// Replaces $[enumname:attr] with the attr attribute of the item keyed enumkey, or with the
		/// key list for getlist(), and recurses while such markers remain; e.g. $[ops:code] with
		/// enumkey admin becomes the code attribute of item admin. A marker without a colon is left
		/// in place, and an empty enumkey returns an empty string.
		/// </summary>
		private string ReplaceEnumValue(string val, string enumname, string enumkey)
		{
			string attribname = string.Empty;
			string attribval = "key";
			if(enumkey.Equals(string.Empty))
				return string.Empty;
			// replace enum option values in string
			int end;
			int index = val.IndexOf("$[" + enumname);
			if(index > -1)
			{
				end = val.IndexOf("]", index);
				attribname = val.Substring(index+2, end-index-2);
						
				// we have detected an explicit choice
				// that is we explicitely tell the xml which attrib value we want from
				// the choice
				int innerindex = attribname.IndexOf(":", 0);

				if(innerindex > -1)
				{
                    attribval = attribname.Substring(innerindex + 1);
                    string retVal;
                    // getlist() gives the comma-joined keys of all items, not an attribute.
                    if (attribval == "getlist()")
                    {
                        retVal = EnumToStringList(enumname);
                    }
                    else
                    {
                        XmlNode xitem = GetEnumeration(enumname).SelectSingleNode("item [@key='" + enumkey + "']");
                        retVal = xitem.Attributes.GetNamedItem(attribval).Value.ToString();
                    }
                    val = val.Replace(val.Substring(index, end - index + 1), retVal);
                    val = ReplaceEnumValue(val, enumname, enumkey);
				}
			}
			return val;
		}
        /// <summary>
        /// Gets the property for a certain key. If property contains another property or a system wide
        /// property the topmost property will be returnd.
        /// </summary>
        /// <param name="enumtable"> The actual enumeration. Is parsed from property key.
        /// Enumeration in a key defined automacally in enum.xml (format: prop key="**<enumname>**:key").
        /// In order to take an enumation value to choose amongst the enumation 
        /// attach a $[<EnumName>] string to a property
        /// for example <property key="oracle.operators.security" value="select * from
        /// myschema.x where x.yy = $[myoperatorxx:securitycode]"/>
        /// </param>
        /// <param name="enumkey">
        /// possible binding of enum for this property
        /// </param>
        public void GetPropertyValue(string propertykey, string enumtable, string enumkey,
            out string val, out Hashtable tbl)
        {
            // When no enumtable is given, the enum name is taken from the first $[...] marker
            // without its :attribute suffix; e.g. id=$[ops:code] gives ops.
            try
            {
	        	int i, j;
				if(enumtable.Equals(string.Empty))
				{
					i = propertykey.IndexOf("$[");
					if(i > -1)
					{
						j = propertykey.IndexOf("]", i+1);
						enumtable = propertykey.Substring(i+2, j-i-2);
						i = enumtable.IndexOf(":");
						if(i > -1)
							enumtable = enumtable.Substring(0,i);
					}
				}
				              

                string retVal = string.Empty;
                val = propertykey;

                // Properties are expanded both before and after the enum substitution, so a ${...}
                // inside a chosen item attribute is expanded too.
                propertykey = ParseToLowest(propertykey);
                tbl = null;

                if (enumtable.Length > 0 && enumkey.Length > 0)
                {
                    propertykey = ReplaceEnumValue(propertykey, enumtable, enumkey);
                }
                
                propertykey = ParseToLowest(propertykey);
                // $[file:key] at the start selects one segment of a ~-separated enumkey: the
                // segment whose position equals the number of ~ before %file% in enumtable. E.g.
                // enumtable a~%file%x counts one separator, so enumkey one~C:\f.txt~z gives
                // C:\f.txt. An enumtable without %file% gives the first segment.
                if (propertykey.IndexOf("$[file:key]") == 0)
                {
                    //index of files(s) in enumkey
                    int indexOfFileInKey = enumtable.IndexOf("%file%");
                    int cnt = 0;
                    int k = 0;
                    while (k < indexOfFileInKey && k != -1)
                    {
                        k = enumtable.IndexOf("~", k);
                        // Only separators before the file marker count.
                        if (k >= 0 && k < indexOfFileInKey)
                        {
                            cnt ++;
                            k ++;
                        }                            
                    }
                    k = 0;
                    for (i = 0; i < cnt; i ++)
                    {
                        k = enumkey.IndexOf("~", k) + 1;
                    }

                    int end = enumkey.IndexOf("~", k);
                    if (end >= 0)
                    {
                        val = enumkey.Substring(k, end - k);
                    }
                    else
                    {
                        val = enumkey.Substring(k);
                    }
                    tbl = null;
                    return;
                }
                // When the value spans an enumeration, the table is returned through tbl and val
                // keeps the unexpanded input; otherwise val is the fully expanded string.
                ReplaceEnumerations(propertykey, out propertykey, out tbl);
                if (tbl != null)
                {
                    if (retVal.Length > 0)
                    {
                        val = tbl[retVal].ToString();
                        tbl = null;
                        return;
                    }

                }              
                else
                {
                    val = propertykey;
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

		/// <summary>
		/// Builds name-to-value pairs from the node's parameters/parameter children, bound to the
		/// given enum item. A parameter whose condition is false is left out entirely, while a
		/// property in the same case is kept as an empty string. A repeated name or an expansion
		/// error is rethrown with the parameter's name.
		/// </summary>
		public Hashtable GetParameterTable(System.Xml.XmlNode item, string enumtable, string enumkey)
		{
			string key = string.Empty;
			Hashtable ht = new Hashtable();
			XmlNodeList parameters = item.SelectNodes("parameters/parameter");
			try
			{
				if(parameters != null)
				{
					Hashtable itmtbl;
					foreach(XmlNode parameter in parameters)
					{
						bool evalCondition = true;
						key = parameter.Attributes.GetNamedItem("name").Value.ToString();
						string val = parameter.Attributes.GetNamedItem("value").Value.ToString();
						string condition = TaskHelper.GetAttributeValue(parameter, "condition", "");
						if(condition.Length > 0)
						{
							evalCondition = EvaluateCondition(condition, enumtable, enumkey);							
						}
						if(evalCondition)
						{
							itmtbl = new Hashtable();
							GetPropertyValue(val, enumtable, enumkey, out val, out itmtbl);
							if(itmtbl != null)
								ht.Add(key, itmtbl);
							else
								ht.Add(key, val);
						}
					}
				}
			}
			catch(System.Exception e)
			{
				throw new System.ApplicationException("Could not evaluate parameter " + key + ".", e);
			}
			return ht;

		}

		/// <summary>
		/// Looks up a public method of alba.api.Methods by exact, case-sensitive name and passes
		/// the string arguments as its parameter list, so their count must match the method's
		/// signature or Invoke throws. A new Methods object is created for each call, and the
		/// result is returned as text.
		/// </summary>
		private string CallAlbaAPI(string methodname, string[] plist)
		{
			Object returnvalue = null;
			alba.api.Methods albaApi = new alba.api.Methods();

			MethodInfo method = albaApi.GetType().GetMethod(methodname);
            
			if(method == null)
            {
            	throw new System.ApplicationException("Method " + methodname + " is not supported!");
            }            
            returnvalue = method.Invoke(albaApi, plist as Object[]);
            
			return returnvalue.ToString();
		}
	}
}
