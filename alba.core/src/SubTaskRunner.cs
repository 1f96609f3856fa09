/*
 * Loads a subtask definition file with external resolution turned off, then loads each included
 * file and builds XMLProperties for its taskrunner section.
 */
using System.Xml;
using Framework.Utilities.Logging;

namespace alba.core
{
	public class SubTaskRunner
	{
		private XmlDocument mXDoc;
		private XMLProperties mXmlProperties;
		public SubTaskRunner(string filename)
		{
			this.mXDoc = new XmlDocument();
			this.mXDoc.XmlResolver = null;
			this.mXDoc.Load(filename);
			XmlNodeList includes=this.mXDoc.SelectNodes("./subtaskdefinition/includes/file");
			foreach(XmlNode e in includes)
			{
				string f=e.Attributes.GetNamedItem("name").Value;
				XmlDocument include=new XmlDocument();
				include.XmlResolver=null;
				include.Load(f);
				// Each include overwrites the field, so after the loop it holds the last include's
				// properties.
				mXmlProperties=new XMLProperties(include,"taskrunner",null);
			}
		}
	}
}
