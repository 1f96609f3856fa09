// Stand-in for the DTS COM library (DTS). A package loads from a storage file that must exist,
// keeps its global variables, and on Execute raises OnStart and OnFinish on the sinks advised
// through its connection point; it runs no task.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DTS
{
	public interface IDTSStdObject
	{
	}

	public interface PackageEvents
	{
		void OnQueryCancel(string EventSource, ref bool pbCancel);
		void OnStart(string EventSource);
		void OnProgress(string EventSource, string ProgressDescription, int PercentComplete, int ProgressCountLow, int ProgressCountHigh);
		void OnError(string EventSource, int ErrorCode, string Source, string Description, string HelpFile, int HelpContext, string IDofInterfaceWithError, ref bool pbCancel);
		void OnFinish(string EventSource);
	}

	public class GlobalVariable
	{
		public string Name;
		public object Value;
	}

	public class GlobalVariables : IEnumerable
	{
		private readonly List<GlobalVariable> mList = new List<GlobalVariable>();

		public void AddGlobalVariable(string name, object value)
		{
			mList.Add(new GlobalVariable { Name = name, Value = value });
		}

		public void Remove(object name)
		{
			mList.RemoveAll(v => v.Name == name.ToString());
		}

		public IEnumerator GetEnumerator()
		{
			return mList.ToArray().GetEnumerator();
		}
	}

	public interface Package
	{
		GlobalVariables GlobalVariables { get; }
		void LoadFromStorageFile(string UncFile, string Password, string PackageID, string VersionID, string Name, ref object pVarPersistStgOfHost);
		void Execute();
		void UnInitialize();
	}

	public class PackageClass : Package, IConnectionPointContainer, IConnectionPoint
	{
		private readonly GlobalVariables mGlobalVariables = new GlobalVariables();
		private readonly List<PackageEvents> mSinks = new List<PackageEvents>();
		private string mName = string.Empty;

		public GlobalVariables GlobalVariables
		{
			get { return mGlobalVariables; }
		}

		public void LoadFromStorageFile(string UncFile, string Password, string PackageID, string VersionID, string Name, ref object pVarPersistStgOfHost)
		{
			if(!File.Exists(UncFile))
				throw new COMException("The storage file " + UncFile + " was not found.", unchecked((int)0x80030002));
			mName = Path.GetFileNameWithoutExtension(UncFile);
		}

		public void Execute()
		{
			foreach(PackageEvents sink in mSinks)
				sink.OnStart(mName);
			foreach(PackageEvents sink in mSinks)
				sink.OnFinish(mName);
		}

		public void UnInitialize()
		{
		}

		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
		{
			throw new NotImplementedException();
		}

		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			// This stub returns itself for any interface id; a COM connection point container
			// gives CONNECT_E_NOCONNECTION for one it does not support.
			ppCP = this;
		}

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			mSinks.Add((PackageEvents)pUnkSink);
			pdwCookie = mSinks.Count;
		}

		public void Unadvise(int dwCookie)
		{
			// This stub throws, so a sink stays advised. A COM connection point removes the sink
			// that the cookie names.
			throw new NotImplementedException();
		}

		public void GetConnectionInterface(out Guid pIID)
		{
			pIID = typeof(PackageEvents).GUID;
		}

		public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
		{
			ppCPC = this;
		}

		public void EnumConnections(out IEnumConnections ppEnum)
		{
			throw new NotImplementedException();
		}
	}
}
