using System;

namespace alba.core
{
	/// <summary>
	/// Summary description for TaskEventArgs.
	/// </summary>
	public class TaskEventArgs : EventArgs
	{
		/// <summary>
		/// Status the sender has just moved into; raised only when the status actually changes.
		/// </summary>
		public TaskStatusENUM status;
		public TaskEventArgs(TaskStatusENUM status)
		{
			this.status = status;
		}
	}

}
