using System.Collections;
using Framework.Utilities.FileSystem;

namespace alba.core.tasks
{
	/// <summary>
	/// Copies the file src to dst, overwriting dst.
	/// </summary>
	public class FileCopy : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			FileSystemHelper.CopyFile(PropertyHelper.GetParameterValue(parameters, "src"), PropertyHelper.GetParameterValue(parameters, "dst"), true);
		}
	}
}
