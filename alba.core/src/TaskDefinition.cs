/*
 * Holds one parsed task entry and splits its comma-separated dependency and resource lists into
 * arrays when it is built. ForEachItem carries the Enum and OrderBy strings passed in with it.
 */
using System;
using System.Collections;

namespace alba.core
{
	public class TaskDefinition
	{
		public string name;
		private string dependencies;
		private string resources;
		public bool AllowMultipleInstances;
		public string GroupName;
		private string mAssembly;
		public bool Critical=true;
		public string TypeName;
		public string SubTaskFile;
		public int RetryCount;
		public string[] Dependencies;
		public string[] Resources;
		private Hashtable mParameters;
		public string RunCommand;
		public string Description;
		private string mEnumBelonging;
		private long mTimeout;
		public string ErrorMessage;
		public TaskDefinition(string name,string dependencies,string resources,bool AllowMultipleInstances,string GroupName,string AssemblyName,string TypeName,string SubTaskFile,int retry,Hashtable Parameters,string runningCommand,string description,long timeout,ForEachItem ForEachItem,string errmsg)
		{	
			// errmsg, dependencies and resources must be non-null, since Trim and Split are called
			// on them here.
			ErrorMessage=errmsg.Trim();
			this.name=name;
			this.resources=resources;
			this.dependencies=dependencies;
			this.AllowMultipleInstances=AllowMultipleInstances;
			this.GroupName=GroupName;
			this.Assembly=AssemblyName;
			this.TypeName=TypeName;
			this.RetryCount=retry;
			this.mParameters=Parameters;
			this.SubTaskFile=SubTaskFile;
			this.RunCommand=runningCommand;
			this.Description=description;
			this.mTimeout=timeout;
			this.ForEachItem=ForEachItem;
			// A null parameter table becomes an empty one, so Parameters never returns null.
			if(this.mParameters==null)
				this.mParameters=new Hashtable();
			// Split keeps blanks and empty parts: "a, b" gives "a" and " b", and an empty string
			// gives one empty entry.
			Dependencies=this.dependencies.Split(",".ToCharArray());
			Resources=this.resources.Split(",".ToCharArray());
		}
		private ForEachItem mForeachItem;
		public ForEachItem ForEachItem
		{
			get {return mForeachItem;}
			set {mForeachItem=value;}
		}
			
		public string Assembly
		{
			get{return mAssembly;}
			set{mAssembly=value;}
		}
		public string EnumBelonging
		{
			get{return mEnumBelonging;}
			set{this.mEnumBelonging=value;}
		}
		public Hashtable Parameters
		{
			get{return mParameters;}
		}

		public string GetDependenciesString() { return this.dependencies; }
		public string GetResourceString() { return this.resources; }
		public long Timeout{get{return mTimeout;}}
		public string GetCompositeName(string Suffix)
		{
			// With multiple instances allowed, name "copy" and suffix "x" give "copy(x)";
			// otherwise the suffix is ignored.
			if(this.AllowMultipleInstances)
				return this.name+"("+Suffix+")";
			return this.name;
		}
	}

	public class ForEachItem
	{
		public string Enum;
		public string OrderBy;
	}
}
