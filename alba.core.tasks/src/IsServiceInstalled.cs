using System;
using System.Collections;
using System.ServiceProcess;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to determine if there is a service with a 
    /// given name installed on current machine.
    /// The name of the service to check for is specified with the name argumnet.
	/// Task will store "true" in a global property if the service exist, otherwise it 
    /// will store "false".
	/// 
	/// Example on how the task can be used in an xml file.
	/// The task will check if the service with name 'serivce.name1' is installed on this machine.
	/// The result value, true or false , will be stored in global property my_global_property_name
	/// <tasks>
    ///   <IsServiceInstalled name="service.name1" return.value="my_global_property_name" />
	/// <tasks>
	/// </summary>
	public class IsServiceInstalled : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			// Reading DisplayName below is what actually tests whether the service exists; the
			// constructor alone does not query it.
			string serviceName = PropertyHelper.GetParameterValue(parameters, "name");
			string returnValue = PropertyHelper.GetParameterValue(parameters, "return.value", false);
            string ret = "false";

            ServiceController sc = new ServiceController(serviceName);
            try
            {
                // Both branches set "true", so the result depends only on whether reading
                // DisplayName throws.
                if (sc.DisplayName == serviceName)
                    ret = "true";
                else
                    ret="true";

                DefaultLogger.WriteInformation("Service " + serviceName + " is installed.");
            }
            catch (Exception)
            {
                DefaultLogger.WriteInformation("Service " + serviceName + " is not installed.");
                ret = "false";
            }
            finally
            {
                // Runs in finally so the property is always written, "false" by default.
                GlobalProperties.AddProperty(returnValue, ret);
                sc.Dispose();
            }
          
        }        
	}
}
