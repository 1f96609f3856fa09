/*
 * Counts running tasks against a thread limit so that callers can ask whether another task may
 * start.
 */
using Framework.Utilities.Logging;

namespace alba.core
{
	public class TaskCounter
	{
		private int mRunningTasks=0;
		private int mMaxThreads=1;
		private string mName="";
		public TaskCounter(string Name,int MaxNumberOfThreads)
		{
			this.mName=Name;
			this.mMaxThreads=MaxNumberOfThreads;
		}
		public int RunningTasks
		{
			get{return mRunningTasks;}
			set{
				// Negative values are ignored and leave the count unchanged.
				if(value<0) return;
				this.mRunningTasks = value;
			}
		}

		public int MaxThreads
		{
			get{return mMaxThreads;}
			set{mMaxThreads=value;}
		}

		public bool CanStartMoreTasks
		{
			// With MaxThreads 3, running 2 gives true and running 3 gives false.
			get
			{  if(this.mMaxThreads>this.mRunningTasks)
				   return true;
				return false;
			}
		}

	}
}
