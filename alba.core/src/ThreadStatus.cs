/*
 * Keeps a lock-guarded list of task outcomes, one entry per exact task name. SetStatus writes to
 * the list, and the other methods query it by name or as a whole. GetStatus returns 1 for success,
 * 0 for failure and -1 when no entry matches.
 */
using System;
using System.Collections;
using System.Threading;
using Framework.Utilities.Logging;

namespace alba.core
{
	/// <summary>
	/// Summary description for ThreadStatus.
	/// </summary>
	public class ThreadStatus
	{
		private bool collectTaskResult;

		public bool CollectTaskResults
		{
			set
			{
				collectTaskResult=value;
			}
			get
			{
				return collectTaskResult;
			}
		}


		/// <summary>
		/// Snapshot copy, taken under the lock that SetStatus holds.
		/// </summary>
		public ArrayList GetResultStatusArray()
		{
			ArrayList al=new ArrayList();
			lock(taskStatusArray)
				al.AddRange(taskStatusArray);
			return al;
		}

		public int GetStatus(string taskname)
		{
			Monitor.Enter(taskStatusArray);
			foreach(taskStatusStuct status in taskStatusArray)
			{
				// Matches the whole stored name or the part after a ".", so "r.A" matches "A" but
				// "r.preA" and "r.A(1)" do not; the first such entry wins.
				int pos=status.taskname.IndexOf(taskname);
				if (pos>=0)
				{
					if (status.taskname==taskname || status.taskname.EndsWith("."+taskname))
					{
						if (status.terminatedSuccessfully)
						{
							Monitor.Exit(taskStatusArray);
							return 1;
						}
						else
						{
							Monitor.Exit(taskStatusArray);
							return 0;
						}
					}
				}
			}
			Monitor.Exit(taskStatusArray);
			return -1;
		}

		/// <summary>
		/// An empty list counts as all successful, so this returns true before any task has
		/// reported.
		/// </summary>
		public bool WasAllThreadsSuccessful()
		{

			Monitor.Enter(taskStatusArray);
			foreach(taskStatusStuct status in taskStatusArray)
			{

				if (!status.terminatedSuccessfully)
				{
					Monitor.Exit(taskStatusArray);
					return false;
				}

			}

			Monitor.Exit(taskStatusArray);
			return true;
		}

		public void SetStatus(string taskname,bool terminatedSuccessful)
		{
			Monitor.Enter(taskStatusArray);
			taskStatusStuct status=new taskStatusStuct();
			bool exist=false;
			foreach(taskStatusStuct statusIndex in taskStatusArray)
			{
				if (statusIndex.taskname==taskname)
				{
					status=statusIndex;
					exist=true;
					break;
				}
			}

			if (!exist)
			{
				taskStatusStuct stub=new taskStatusStuct();
				stub.taskname=taskname;
				stub.terminatedSuccessfully=terminatedSuccessful;
				taskStatusArray.Add(stub);
			}
			else
			{
				// Once an entry is recorded as failed it stays failed. Only a successful entry is
				// overwritten, so a later success cannot clear an earlier failure.
				if (status.terminatedSuccessfully)
				{
					// The struct is a copy, so it is removed and re-added rather than edited in
					// place. This moves the entry to the end of the list.
					taskStatusArray.Remove(status);
					status.terminatedSuccessfully=terminatedSuccessful;
					taskStatusArray.Add(status);
				}
			}
			Monitor.Exit(taskStatusArray);
		}

		private ArrayList taskStatusArray = new ArrayList();

		public struct taskStatusStuct
		{
			public string taskname;
			public bool terminatedSuccessfully;
		}
	}
}
