using System;
using System.Collections;
using System.Xml;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to update an xml file element.
	/// 
	/// Example on how the task cant be used in an xml file.
	/// The task will update the xml element catalog/software/image/src in the file c:\temp\test.xml with the value \\203.0.113.10\share\apps\MyApp\
	/// 
	/// <tasks>
	///		<UpdateXmlElement filename="c:\temp\test.xml" element="catalog/software/image/src" value="\\203.0.113.10\share\apps\MyApp\" />
	/// <tasks>
	/// 
	/// </summary>
	public class UpdateXmlElement : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
        {
			string filename = parameters["filename"].ToString();
			string element = parameters["element"].ToString();
			string elementValue = parameters["value"].ToString();
			
			XmlDocument doc = new XmlDocument();
			// A null resolver stops external entities and DTDs from being fetched while loading.
			doc.XmlResolver = null;
			doc.Load(filename);
			// The expression is XPath relative to the document, and the cast throws if it selects
			// a node that is not an element.
			XmlElement elem = (XmlElement) doc.SelectSingleNode(element);
			
			if (elem == null)
			{
				throw new ApplicationException("Element " + element + " not found!");
			}
			
			elem.InnerText = elementValue;
			// Saving rewrites the whole file, so formatting and whitespace in the original file
			// may change.
			doc.Save(filename);
            DefaultLogger.WriteInformation("Text of Element " + element + " updated to " + elementValue);
        }

	}
}
