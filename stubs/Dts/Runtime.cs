// Stand-in for the SSIS runtime (Microsoft.SqlServer.Dts.Runtime), which no package registry
// serves. LoadPackage reads the package's variables from the .dtsx file; Execute runs no task
// and succeeds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Microsoft.SqlServer.Dts.Runtime
{
	public enum DTSExecResult
	{
		Success = 0,
		Failure = 1,
		Completion = 2,
		Canceled = 3
	}

	public class DtsObject
	{
	}

	public interface IDTSEvents
	{
		bool OnError(DtsObject source, int errorCode, string subComponent, string description, string helpFile, int helpContext, string idofInterfaceWithError);
	}

	public class DefaultEvents : IDTSEvents
	{
		public virtual bool OnError(DtsObject source, int errorCode, string subComponent, string description, string helpFile, int helpContext, string idofInterfaceWithError)
		{
			return false;
		}
	}

	public class Variable
	{
		public string Name;
		public object Value;
	}

	public class Variables : IEnumerable
	{
		private readonly List<Variable> mList = new List<Variable>();

		internal void Add(Variable variable)
		{
			mList.Add(variable);
		}

		public Variable this[string name]
		{
			get { return mList.Find(v => v.Name == name); }
		}

		public IEnumerator GetEnumerator()
		{
			return mList.ToArray().GetEnumerator();
		}
	}

	public class Package : DtsObject
	{
		public readonly Variables Variables = new Variables();

		public DTSExecResult Execute()
		{
			return DTSExecResult.Success;
		}
	}

	public class Application
	{
		/// <summary>
		/// Reads each Variable element's ObjectName and VariableValue; a file that cannot be read is
		/// reported to the listener and thrown.
		/// </summary>
		public Package LoadPackage(string fileName, IDTSEvents events)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(fileName);
			}
			catch(Exception e)
			{
				if(events != null)
					events.OnError(null, -1, "LoadPackage", e.Message, string.Empty, 0, string.Empty);
				throw;
			}
			Package package = new Package();
			foreach(XmlElement element in doc.GetElementsByTagName("*"))
			{
				if(element.LocalName != "Variable")
					continue;
				Variable variable = new Variable();
				foreach(XmlAttribute attribute in element.Attributes)
					if(attribute.LocalName == "ObjectName")
						variable.Name = attribute.Value;
				foreach(XmlNode child in element.ChildNodes)
					if(child.LocalName == "VariableValue")
						variable.Value = child.InnerText;
				if(variable.Name != null)
					package.Variables.Add(variable);
			}
			return package;
		}
	}
}
