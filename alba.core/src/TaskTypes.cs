using System.Collections;

namespace alba.core
{
	public delegate void TaskGroupEventHandler(TaskGroup sender,TaskEventArgs e);

	/// <summary>
	/// Raised before a worker starts; a handler can call VoteNotOk on the sender to cancel that one
	/// start.
	/// </summary>
	public delegate void BeforeStartEventHandler(WorkerThread sender);

	/// <summary>
	/// Status for tasks.
	/// </summary>
	public enum TaskStatusENUM
	{
		NotStarted=0,
		Running=1,
		Finished=2
	}

	/// <summary>
	/// Success level for tasks
	/// </summary>
	public enum SuccessLevelENUM
	{
		Success		=0,
		Failed		=1,
		/// <summary>
		/// Initial level of every worker until its run finishes or it is marked otherwise.
		/// </summary>
		Unknown		=2,
        /// <summary>
        /// Counts as a graceful finish, yet ThreadStatus is not updated for it.
        /// </summary>
        ConditionEvaluatedToFalse=3
    }

	public delegate void TaskStartDelegate();

	/// <summary>
	/// Named collection of tasks with a common status.
	/// </summary>
	internal class holder
	{
		/// <summary>
		/// Group name shared by all tasks in Tasks, which carry the common Status.
		/// </summary>
		public string name;
		public TaskStatusENUM Status;
		public ArrayList Tasks=new ArrayList();

		public holder(string name)
		{
			this.name=name;
		}
	}
}
