using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Framework.Utilities;

namespace ShellLinks
{
	/// <summary>
	/// A shortcut (.lnk) file, read and written in the shell link format itself: a header, the
	/// target in the link info (a local base path, or for "\\server\share\rest" a network link
	/// holding the share and "rest" as the path suffix), and the string data (working folder,
	/// arguments, icon location) in UTF-16.
	/// </summary>
	public class ShellShortcut
	{
		private const uint HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8, HasWorkingDir = 0x10,
			HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;
		private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

		private readonly string mFile;
		private int mIconIndex;

		public string Path = string.Empty;
		public string Arguments = string.Empty;
		public string WorkingDirectory = string.Empty;
		public string Description = string.Empty;
		private string mIconPath = string.Empty;

		/// <summary>
		/// "shell32.dll, 52" sets the icon file and its index.
		/// </summary>
		public string IconPath
		{
			get { return mIconPath; }
			set
			{
				Match m = Regex.Match(value, @"^(.*?)\s*,\s*(-?\d+)$");
				mIconPath = m.Success ? m.Groups[1].Value : value;
				mIconIndex = m.Success ? int.Parse(m.Groups[2].Value) : 0;
			}
		}

		/// <summary>
		/// The file fileName in the special folder; with no folder name, fileName is the path. An
		/// existing file is read.
		/// </summary>
		public ShellShortcut(string specialFolderName, string fileName)
		{
			mFile = specialFolderName.Length > 0 ? System.IO.Path.Combine(helper.GetSpecialFolderPath(specialFolderName), fileName) : fileName;
			if(File.Exists(mFile))
				Read();
		}

		private void Read()
		{
			using(BinaryReader r = new BinaryReader(File.OpenRead(mFile)))
			{
				if(r.ReadUInt32() != 0x4C || new Guid(r.ReadBytes(16)) != LinkClsid)
					throw new InvalidDataException(mFile + " is not a shortcut file");
				uint flags = r.ReadUInt32();
				r.ReadBytes(32);
				mIconIndex = r.ReadInt32();
				r.ReadBytes(16);
				if((flags & 0x1) != 0)
					r.ReadBytes(r.ReadUInt16());
				string relative = null;
				if((flags & HasLinkInfo) != 0)
				{
					long start = r.BaseStream.Position;
					uint size = r.ReadUInt32();
					r.ReadUInt32();
					uint infoFlags = r.ReadUInt32();
					r.ReadUInt32();
					uint basePath = r.ReadUInt32();
					uint network = r.ReadUInt32();
					uint suffix = r.ReadUInt32();
					if((infoFlags & 1) != 0)
						Path = AnsiAt(r, start + basePath) + AnsiAt(r, start + suffix);
					else if((infoFlags & 2) != 0)
					{
						// The network link's net name offset follows its size and flags.
						r.BaseStream.Position = start + network + 8;
						Path = AnsiAt(r, start + network + r.ReadUInt32());
						string rest = AnsiAt(r, start + suffix);
						if(rest.Length > 0)
							Path += "\\" + rest;
					}
					r.BaseStream.Position = start + size;
				}
				bool unicode = (flags & IsUnicode) != 0;
				if((flags & HasName) != 0) Description = ReadString(r, unicode);
				if((flags & HasRelativePath) != 0) relative = ReadString(r, unicode);
				if((flags & HasWorkingDir) != 0) WorkingDirectory = ReadString(r, unicode);
				if((flags & HasArguments) != 0) Arguments = ReadString(r, unicode);
				if((flags & HasIconLocation) != 0) mIconPath = ReadString(r, unicode);
				if(Path.Length == 0 && relative != null)
					Path = relative;
			}
		}

		private static string AnsiAt(BinaryReader r, long position)
		{
			r.BaseStream.Position = position;
			MemoryStream text = new MemoryStream();
			for(byte b = r.ReadByte(); b != 0; b = r.ReadByte())
				text.WriteByte(b);
			return Encoding.Default.GetString(text.ToArray());
		}

		private static string ReadString(BinaryReader r, bool unicode)
		{
			int count = r.ReadUInt16();
			return unicode ? Encoding.Unicode.GetString(r.ReadBytes(count * 2)) : Encoding.Default.GetString(r.ReadBytes(count));
		}

		private static void WriteString(BinaryWriter w, string text)
		{
			w.Write((ushort)text.Length);
			w.Write(Encoding.Unicode.GetBytes(text));
		}

		public void Save()
		{
			uint flags = HasLinkInfo | IsUnicode;
			if(Description.Length > 0) flags |= HasName;
			if(WorkingDirectory.Length > 0) flags |= HasWorkingDir;
			if(Arguments.Length > 0) flags |= HasArguments;
			if(mIconPath.Length > 0) flags |= HasIconLocation;
			byte[] target = Encoding.Default.GetBytes(Path);
			byte[] volumeId = { 0x11, 0, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0, 0x10, 0, 0, 0, 0 };
			Match share = Regex.Match(Path, @"^(\\\\[^\\]+\\[^\\]+)\\?(.*)$");

			using(BinaryWriter w = new BinaryWriter(File.Create(mFile)))
			{
				long now = DateTime.Now.ToFileTime();
				w.Write(0x4C);
				w.Write(LinkClsid.ToByteArray());
				w.Write(flags);
				w.Write(File.Exists(Path) ? 0x20 : Directory.Exists(Path) ? 0x10 : 0);
				w.Write(now);
				w.Write(now);
				w.Write(now);
				w.Write(File.Exists(Path) ? (uint)new FileInfo(Path).Length : 0u);
				w.Write(mIconIndex);
				w.Write(1);
				w.Write(new byte[12]);

				if(share.Success)
				{
					// Link info: header, network link (size, flags: valid net type, net name
					// offset, no device, LAN Manager), share name, path suffix.
					byte[] net = Encoding.Default.GetBytes(share.Groups[1].Value);
					byte[] rest = Encoding.Default.GetBytes(share.Groups[2].Value);
					int network = 0x14 + net.Length + 1;
					w.Write(0x1C + network + rest.Length + 1);
					w.Write(0x1C);
					w.Write(2);
					w.Write(0);
					w.Write(0);
					w.Write(0x1C);
					w.Write(0x1C + network);
					w.Write(network);
					w.Write(2);
					w.Write(0x14);
					w.Write(0);
					w.Write(0x20000);
					w.Write(net);
					w.Write((byte)0);
					w.Write(rest);
					w.Write((byte)0);
				}
				else
				{
					// Link info: header, volume id of a fixed drive, local base path, empty suffix.
					int basePath = 0x1C + volumeId.Length;
					w.Write(basePath + target.Length + 2);
					w.Write(0x1C);
					w.Write(1);
					w.Write(0x1C);
					w.Write(basePath);
					w.Write(0);
					w.Write(basePath + target.Length + 1);
					w.Write(volumeId);
					w.Write(target);
					w.Write((short)0);
				}

				if(Description.Length > 0) WriteString(w, Description);
				if(WorkingDirectory.Length > 0) WriteString(w, WorkingDirectory);
				if(Arguments.Length > 0) WriteString(w, Arguments);
				if(mIconPath.Length > 0) WriteString(w, mIconPath);
				w.Write(0);
			}
		}
	}

	public class Link
	{
		/// <summary>
		/// Creates or, with overwrite, replaces the shortcut linkName (".lnk" added when missing)
		/// in folder. Without a working folder the target's own folder is used.
		/// </summary>
		public static void Update(string folder, string target, string linkName, bool overwrite, string iconPath, string arguments, string workingDirectory)
		{
			if(!linkName.EndsWith(".lnk"))
				linkName += ".lnk";
			string file = Path.Combine(folder, linkName);
			if(File.Exists(file) && !overwrite)
				return;
			ShellShortcut link = new ShellShortcut(string.Empty, file);
			link.Path = target;
			link.Arguments = arguments;
			link.IconPath = iconPath;
			link.WorkingDirectory = workingDirectory.Length > 0 ? workingDirectory : Path.GetDirectoryName(target);
			link.Save();
		}

		public static string GetTargetArguments(string folder, string fileName)
		{
			return Open(folder, fileName).Arguments;
		}

		public static void UpdateArguments(string folder, string fileName, string arguments)
		{
			ShellShortcut link = Open(folder, fileName);
			link.Arguments = arguments;
			link.Save();
		}

		private static ShellShortcut Open(string folder, string fileName)
		{
			string file = Path.Combine(folder, fileName);
			if(!File.Exists(file))
				throw new FileNotFoundException("The shortcut " + file + " was not found", file);
			return new ShellShortcut(string.Empty, file);
		}
	}
}
