using System.Collections;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task will write custom logs to the log file.
	/// 
	/// Example on how the task cant be used in an xml file.
	/// <tasks>
	///   <WriteInformation message="Line1"  loglevel="error" />
	///   <WriteInformation message="Line1"  loglevel="error"  />
	///   <WriteInformation message="Line2" />
	///   This task will write Line1 to the log as an error message and Line2 as an information message
	/// <tasks>
	/// </summary>
	public class WriteInformation : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
            string text = parameters["message"].ToString();
            string logLevel = PropertyHelper.GetParameterValue(parameters, "loglevel", "info");
            // Values are matched case sensitively, so "Error" falls through to information.
            switch (logLevel)
            {
                case "info" :
                    DefaultLogger.WriteInformation(text);
                    break;
                case "warning":
                    DefaultLogger.WriteWarning(text);
                    break;
                case "error":
                    DefaultLogger.WriteError(text);
                    break;
                default:
                    DefaultLogger.WriteInformation(text);
                    break;
            }
		}
	}
	
}
