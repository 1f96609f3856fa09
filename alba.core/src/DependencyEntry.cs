/*
 * Records that one named task depends on another, plus a flag saying whether the dependency
 * requires success. Both constructors go through Init, and the two-argument form sets that flag to
 * true.
 */
using Framework.Utilities.Logging;

namespace alba.core
{
	/// <summary>
	/// Represents a dependency connection, vector
	/// </summary>
	public class DependencyEntry
	{
		public string mTask;


		public string task
		{
			get
			{
				return mTask;
			}
		}


		/// <summary>
		/// Unlike task, this name can be replaced after construction through the property setter.
		/// </summary>
		public string mDependentOnTask;
		public string dependentOnTask
		{
			get
			{
				return mDependentOnTask;
			}
			set
			{
				mDependentOnTask=value;
			}
		}

		public bool mRequireSuccess=true;
		public bool RequireSuccess
		{
			get
			{
				return mRequireSuccess;
			}
		}

		public DependencyEntry(string task, string dependentOnTask)
		{
			Init(task,dependentOnTask,true);
		}

		public DependencyEntry(string task, string dependentOnTask,bool RequireSuccess)
		{
			Init(task,dependentOnTask,RequireSuccess);
		}

		private void Init(string task, string dependentOnTask,bool RequireSuccess)
		{
			mTask=task;
			mDependentOnTask=dependentOnTask;
			mRequireSuccess=RequireSuccess;
		}
	}
}
