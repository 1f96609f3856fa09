/*
 * Calls the mpr.dll connection functions with a disk resource built from LocalDrive and ShareName,
 * and cancels the connection by its local name. Any nonzero result that is not accepted becomes a
 * Win32Exception carrying that error code.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace alba.core.network
{
	/// <summary>
	/// Maps and unmaps a network share as a local drive through mpr.dll.
	/// </summary>
	public class NetworkDrive
	{
		private const int RESOURCETYPE_DISK = 1;
		private const int ERROR_NOT_CONNECTED = 2250;

		/// <summary>
		/// Sequential layout keeps the fields in the order the native structure expects.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct NETRESOURCE
		{
			public int dwScope;
			public int dwType;
			public int dwDisplayType;
			public int dwUsage;
			public string lpLocalName;
			public string lpRemoteName;
			public string lpComment;
			public string lpProvider;
		}

		[DllImport("mpr.dll")]
		private static extern int WNetAddConnection2(ref NETRESOURCE netResource, string password, string username, int flags);

		[DllImport("mpr.dll")]
		private static extern int WNetCancelConnection2(string name, int flags, bool force);

		public bool Force;
		public string ShareName = string.Empty;
		public string LocalDrive = string.Empty;

		public void MapDrive(string user, string password)
		{
			NETRESOURCE resource = new NETRESOURCE();
			resource.dwType = RESOURCETYPE_DISK;
			resource.lpLocalName = LocalDrive;
			resource.lpRemoteName = ShareName;
			// Flags 0 asks for no remembered connection, so the mapping does not come back at the
			// next logon.
			int result = WNetAddConnection2(ref resource, password, user, 0);
			if(result != 0)
				throw new Win32Exception(result);
		}

		/// <summary>
		/// A drive that is not mapped is no error.
		/// </summary>
		public void UnMapDrive()
		{
			// With Force, the connection is cancelled even while files on it are open.
			int result = WNetCancelConnection2(LocalDrive, 0, Force);
			if(result != 0 && result != ERROR_NOT_CONNECTED)
				throw new Win32Exception(result);
		}
	}
}
