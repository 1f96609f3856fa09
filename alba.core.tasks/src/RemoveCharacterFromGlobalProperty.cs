using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceProcess;

using Framework.Utilities.Logging;
using Framework.Utilities.Compression;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// This task is used to remove selected characters from given gloabel property
	/// 
	/// Example on how the task cant be used in an xml file.
	/// The task will remove all charater \.exe from the global property my_global_property_name
	/// 
	/// <tasks>
	///   <RemoveCharacterFromGlobalProperty  character.to.remove="\.exe" global.property.name="my_global_property_name" />
	/// <tasks>
	/// </summary>
	public class RemoveCharacterFromGlobalProperty : ITask
	{
		/// <summary>
	    /// Start execution of a task. All tasks must implement this method.
	    /// </summary>
	    /// <param name="properties">Description about what properties that are avalible in the file and their current values</param>
	    /// <param name="parameters">All the parameters for this task as defined in the xml file</param>
	    public void Start(Hashtable properties, Hashtable parameters)
		{
			string characterToRemove = PropertyHelper.GetParameterValue(parameters, "character.to.remove", true);
			string globallPropertyName = PropertyHelper.GetParameterValue(parameters, "global.property.name", true);
			string globallPropertyValue = GlobalProperties.GetProperty(globallPropertyName);
			// Each pass removes the whole search string where IndexOf finds it, so "\.exe" removed
			// from "a\.exe" leaves "a". An empty search string removes nothing.
			int index = globallPropertyValue.IndexOf(characterToRemove);
			while (index > -1 && characterToRemove.Length > 0)
			{
				globallPropertyValue = globallPropertyValue.Remove(index, characterToRemove.Length);
				index = globallPropertyValue.IndexOf(characterToRemove);

			}
			// Writes the result back under the same name, replacing the old value.
			GlobalProperties.AddProperty(globallPropertyName, globallPropertyValue);
		}
	}
}
