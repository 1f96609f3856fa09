/*
 * Runs a nested task list from an XML file on a fresh TaskManager under the parent task's name.
 */
using System;
using System.Collections;
using Framework.Utilities.Logging;

namespace alba.core.tasks
{
	public class RunFromXML
	{
		string mFile=string.Empty;
		string mZipFile=string.Empty;
		public RunFromXML(string ZipFile,string xmlfile)
		{
			this.mFile=xmlfile;
		}
		
		public void Start(string ParentTaskName,Hashtable parameters,bool overrideRunAttribute,string overrideCriticalAttribute)
		{
			try
			{
				TaskManager tm=new TaskManager();
				tm.Load(mFile,parameters,ParentTaskName,overrideRunAttribute,overrideCriticalAttribute);
				tm.Run(ParentTaskName,false);
				// A run that ends with a recorded exception becomes an ApplicationException, which
				// the catch below wraps again with the file name.
				if(tm.Exception!=null)
					throw new ApplicationException(ParentTaskName+" failed!");
			}
			catch(Exception E)
			{
				throw new ApplicationException("Error while running "+this.mFile,E);
			}
		}
	}
}
