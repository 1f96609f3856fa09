using System.Collections;
using System.ServiceProcess;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to set a global property to desired value
	/// 
	/// Example on how the task cant be used in an xml file.
	/// The task will set global property my_global_property to the value myvalue
	/// 
	/// <tasks>
	///   <SetGlobalProperty property.name="my_global_property" property.value="myvalue" />
	/// <tasks>
	/// </summary>
	public class SetGlobalProperty : ITask
	{

		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			// Both parameters are read as required, so an empty value cannot be stored through
			// this task.
			string globalPropertyName = PropertyHelper.GetParameterValue(parameters, "property.name", true);
			string globalPropertyValue = PropertyHelper.GetParameterValue(parameters, "property.value", true);
			// Storing a name that already exists replaces its earlier value.
			GlobalProperties.AddProperty(globalPropertyName, globalPropertyValue);
		}


	}
}
