using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Framework.Utilities
{
	public class helper
	{
		/// <summary>
		/// The path of a special folder named as in Environment.SpecialFolder, or in the AllUsers
		/// forms ("AllUsers.Desktop", "AllUsersPrograms"), or QuickLaunch or ProgramData. A common
		/// folder the platform lacks falls back to the user's own, and a folder it lacks altogether
		/// to one of that name in the user's profile. A name it does not know is returned as the
		/// path itself.
		/// </summary>
		public static string GetSpecialFolderPath(string name)
		{
			string path = FindSpecialFolderPath(name);
			return path == null ? name : path;
		}

		private static string FindSpecialFolderPath(string name)
		{
			string folder = name.Replace("AllUsers.", "Common").Replace("AllUsers", "Common");
			if(folder == "CommonDesktop")
				folder = "CommonDesktopDirectory";
			if(folder == "Template")
				folder = "Templates";
			if(folder == "ProgramData")
				folder = "CommonApplicationData";
			if(folder == "QuickLaunch")
				return Path.Combine(GetSpecialFolderPath("ApplicationData"), "Microsoft", "Internet Explorer", "Quick Launch");
			Environment.SpecialFolder special;
			if(!Enum.TryParse(folder, out special) || !Enum.IsDefined(typeof(Environment.SpecialFolder), special))
				return folder.StartsWith("Common") ? FindSpecialFolderPath(folder.Substring(6)) : null;
			string path = Environment.GetFolderPath(special);
			if(path.Length == 0 && folder.StartsWith("Common"))
				path = GetSpecialFolderPath(folder.Substring(6));
			if(path.Length == 0)
				path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), folder);
			return path;
		}

		/// <summary>
		/// "Desktop\Sub" gives the Desktop folder's path with "Sub" under it; a path whose first
		/// part names no special folder is returned as it is.
		/// </summary>
		public static string ConvertToPath(string path)
		{
			string[] parts = path.Split(new char[] {'\\'}, 2);
			string folder = FindSpecialFolderPath(parts[0]);
			if(folder == null)
				return path;
			return parts.Length == 1 ? folder : Path.Combine(folder, parts[1]);
		}

		public static string GetWindowsVersionName()
		{
			OperatingSystem os = Environment.OSVersion;
			if(os.Platform != PlatformID.Win32NT)
				return os.VersionString;
			switch(os.Version.Major * 10 + os.Version.Minor)
			{
				case 50: return "Windows 2000";
				case 51: return "Windows XP";
				case 52: return "Windows Server 2003";
				case 60: return "Windows Vista";
				case 61: return "Windows 7";
				case 62: return "Windows 8";
				case 63: return "Windows 8.1";
				default: return os.Version.Major >= 10 ? "Windows 10" : os.VersionString;
			}
		}
	}

	public class ShellFolders
	{
		public static string DotNetFrameworkRuntime
		{
			get { return RuntimeEnvironment.GetRuntimeDirectory(); }
		}

		[DllImport("shell32.dll")]
		private static extern void SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

		/// <summary>
		/// Tells the shell that file associations changed, so the desktop redraws its icons.
		/// </summary>
		public static void RefreshDesktop()
		{
			SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
		}
	}

	public class Locals
	{
		public static string InternetExplorerPath
		{
			get { return Path.Combine(helper.GetSpecialFolderPath("ProgramFiles"), "Internet Explorer"); }
		}

		/// <summary>
		/// The local name of the system account, which differs by language.
		/// </summary>
		public static string NTAuthorityAccount()
		{
			return WindowsAccount.GetName("S-1-5-18");
		}
	}

	public class WindowsAccount
	{
		public static string GetName(string sid)
		{
			return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
		}
	}
}
