using System.Collections;
using System.Xml;
using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to update an xml file attribute.
	/// 
	/// Example on how the task cant be used in an xml file.
	/// The task will update the xml attribute target from the xml element assembly/assemblyBinding/dependentAssembly/codeBase in the file c:\temp\test.config to the value BIWebServices_v1_0\BIWebServices_v1.asmx
	/// <tasks>
	///   <UpdateXmlAttribute filename="c:\temp\test.xml" node="assembly/assemblyBinding/dependentAssembly/codeBase" attribute="target" value="BIWebServices_v1_0\BIWebServices_v1.asmx" />
	/// <tasks>
	/// </summary>
	public class UpdateXmlAttribute : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
        {
			string filename = parameters["filename"].ToString();
			string node = parameters["node"].ToString();
			string attribute = parameters["attribute"].ToString();
			string attributeValue = parameters["value"].ToString();
			
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(filename);
			// There is no check for null, unlike in UpdateXmlElement, so a missing node ends in a
			// NullReferenceException.
			XmlElement elem = (XmlElement) doc.SelectSingleNode(node);
			
			// SetAttribute creates the attribute if it is absent and replaces its value otherwise.
			elem.SetAttribute(attribute, attributeValue);
			doc.Save(filename);
        }
    }
}
