/*
 * Pairs an event name with the sub-task files listed for it, storing both as given.
 */
namespace alba.core
{
	public class EventDefinition
	{
		public string name;
		public string[] subTaskFiles;
		public EventDefinition(string eventName, string[] eventSubTaskFiles)
		{
			this.name = eventName;
			this.subTaskFiles = eventSubTaskFiles;
		}
	}
}
