namespace alba.core
{
	/// <summary>
	/// TaskRunner.
	/// </summary>
	public delegate void TaskRunnerEventHandler(TaskManager sender,TaskEventArgs e);

	/// <summary>
	/// Dependency description.
	/// </summary>
	public class DependecyDescription
	{
		/// <summary>
		/// Pairs a task name with the task it must wait for.
		/// </summary>
		public string taskname;
		public string dependentontaskname;

		public DependecyDescription()
		{}
	}

}
