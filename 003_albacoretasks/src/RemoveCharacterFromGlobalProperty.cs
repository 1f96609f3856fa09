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
			// IndexOf finds the whole search string, but Remove deletes only one character at that
			// index.
			int index = globallPropertyValue.IndexOf(characterToRemove);
			// With "\.exe" removed from "a\.exe", the first pass drops only the backslash and
			// leaves "a.exe", so the loop ends after one removal. An empty search string is found
			// at index 0 on every pass, so the value shrinks one character at a time until it is
			// empty.
			while (index > -1)
			{
				globallPropertyValue = globallPropertyValue.Remove(index, 1);
				index = globallPropertyValue.IndexOf(characterToRemove);

			}
			// Writes the result back under the same name, replacing the old value.
			GlobalProperties.AddProperty(globallPropertyName, globallPropertyValue);
		}
	}
}
