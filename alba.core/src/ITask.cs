using System.Collections;


namespace alba.core
{
	/// <summary>
	/// Summary description for ITask.
	/// </summary>
	public interface ITask
	{
		/// <summary>
		/// Runs on the worker thread; returning means success and any exception marks the task
		/// Failed.
		/// </summary>
		void Start(Hashtable properties,Hashtable parameters);
	}
}
