/*
 * Maps a network share to a local drive name with the credentials given in username and password,
 * logging the share and drive before it starts.
 */
using System.Collections;

using alba.core;
using alba.core.network;

using Framework.Utilities.Logging;

namespace alba.core.tasks
{
	public class MapNetworkDrive : ITask
	{
		public void Start(Hashtable properties, Hashtable parameters)
		{
			string pUser		= parameters["username"].ToString();
			string pPassword	= parameters["password"].ToString();
			string pShareFolder	= parameters["share"].ToString();
			string pDriveName	= parameters["localdrive"].ToString();

			DefaultLogger.WriteInformation("Mapping " + pShareFolder + " as " + pDriveName);

			NetworkDrive oNetDrive = new NetworkDrive();
			oNetDrive.Force		= true;
			oNetDrive.ShareName	= pShareFolder;
			oNetDrive.LocalDrive= pDriveName;
			// Force is set before both calls, and any existing mapping of the drive is removed
			// before the new mapping is made.
			oNetDrive.UnMapDrive();
			oNetDrive.MapDrive(pUser, pPassword);
		}
	}
}
