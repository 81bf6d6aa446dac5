// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using FrozenLib.IO;
using FrozenLib.Windows.Win32;

namespace FrozenLib.Windows.Shell
{
	/// <summary>
	/// Which icon a file icon is: the file's own, or for File and Folder the icon of the file or
	/// folder when it exists, else the plain icon of a file or a folder of that name.
	/// </summary>
	public enum FileIconKinds
	{
		None,
		File,
		Folder,
	}

	/// <summary>
	/// The SW_ show commands of a started window, by their Win32 numbers.
	/// </summary>
	public enum ShowWindowCommands
	{
		SW_SHOWNORMAL = 1,
	}

	/// <summary>
	/// The shell's special folders (CSIDL values). Some names are written with the CSIDL_ prefix
	/// as aliases of the same value.
	/// </summary>
	public enum CSIDL
	{
		DESKTOP = 0x0000,
		INTERNET = 0x0001,
		PROGRAMS = 0x0002,
		CONTROLS = 0x0003,
		PRINTERS = 0x0004,
		PERSONAL = 0x0005,
		FAVORITES = 0x0006,
		STARTUP = 0x0007,
		RECENT = 0x0008,
		SENDTO = 0x0009,
		BITBUCKET = 0x000a,
		STARTMENU = 0x000b,
		MYMUSIC = 0x000d,
		MYVIDEO = 0x000e,
		DESKTOPDIRECTORY = 0x0010,
		DRIVES = 0x0011,
		NETWORK = 0x0012,
		NETHOOD = 0x0013,
		FONTS = 0x0014,
		TEMPLATES = 0x0015,
		COMMON_STARTMENU = 0x0016,
		COMMON_PROGRAMS = 0x0017,
		COMMON_STARTUP = 0x0018,
		COMMON_DESKTOPDIRECTORY = 0x0019,
		APPDATA = 0x001a,
		PRINTHOOD = 0x001b,
		LOCAL_APPDATA = 0x001c,
		COMMON_FAVORITES = 0x001f,
		INTERNET_CACHE = 0x0020,
		COOKIES = 0x0021,
		HISTORY = 0x0022,
		COMMON_APPDATA = 0x0023,
		WINDOWS = 0x0024,
		CSIDL_WINDOWS = WINDOWS,
		SYSTEM = 0x0025,
		PROGRAM_FILES = 0x0026,
		MYPICTURES = 0x0027,
		PROFILE = 0x0028,
		SYSTEMX86 = 0x0029,
		PROGRAM_FILESX86 = 0x002a,
		PROGRAM_FILES_COMMON = 0x002b,
		PROGRAM_FILES_COMMONX86 = 0x002c,
		COMMON_TEMPLATES = 0x002d,
		COMMON_DOCUMENTS = 0x002e,
		COMMON_ADMINTOOLS = 0x002f,
		ADMINTOOLS = 0x0030,
		CONNECTIONS = 0x0031,
		COMMON_MUSIC = 0x0035,
		COMMON_PICTURES = 0x0036,
		COMMON_VIDEO = 0x0037,
		RESOURCES = 0x0038,
		CDBURN_AREA = 0x003b,
		COMPUTERSNEARME = 0x003d,
	}

	public static class ShellUtility
	{
		/// <summary>
		/// The folder's path, or null when the folder has none here (virtual folders, missing ones).
		/// </summary>
		public static LocalPath GetFolderPath(CSIDL folder)
		{
			var path = new StringBuilder(MAX_PATH);
			if (SHGetFolderPath(IntPtr.Zero, (int)folder, IntPtr.Zero, 0, path) != 0) return null;
			return LocalPath.TryParse(path.ToString());
		}

		/// <summary>
		/// The file's small icon.
		/// </summary>
		public static BitmapSource GetFileIcon(string filePath)
		{
			return GetFileIcon(filePath, FileIconKinds.None, new Size(SystemParameters.SmallIconWidth, SystemParameters.SmallIconHeight));
		}

		/// <summary>
		/// The small or the large icon, whichever the size asks for (see IconSizeExt.FromSize).
		/// </summary>
		public static BitmapSource GetFileIcon(string filePath, FileIconKinds kind, Size size)
		{
			if (filePath == null) throw new ArgumentNullException("filePath");
			var flags = SHGFI_ICON | (IconSizeExt.FromSize(size) == IconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON);
			uint attributes = 0;
			if (kind != FileIconKinds.None && !System.IO.File.Exists(filePath) && !System.IO.Directory.Exists(filePath))
			{
				flags |= SHGFI_USEFILEATTRIBUTES;
				attributes = kind == FileIconKinds.Folder ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
			}
			var info = new SHFILEINFO();
			if (SHGetFileInfo(filePath, attributes, ref info, (uint)Marshal.SizeOf(info), flags) == IntPtr.Zero)
				throw new ArgumentException("No icon for " + filePath, "filePath");
			return IconToImage(info.hIcon);
		}

		/// <summary>
		/// Moves the file or folder to the recycle bin, as the shell deletes.
		/// </summary>
		public static void Remove(LocalPath path)
		{
			if (path == null) throw new ArgumentNullException("path");
			var operation = new SHFILEOPSTRUCT
			{
				wFunc = FO_DELETE,
				pFrom = path.Value + "\0\0",
				fFlags = FOF_ALLOWUNDO,
			};
			if (SHFileOperation(ref operation) != 0 || operation.fAnyOperationsAborted)
				throw new InvalidOperationException("Could not delete " + path);
		}

		/// <summary>
		/// Copies the icon into a frozen image and destroys the icon.
		/// </summary>
		internal static BitmapSource IconToImage(IntPtr hIcon)
		{
			try
			{
				var image = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				image.Freeze();
				return image;
			}
			finally
			{
				DestroyIcon(hIcon);
			}
		}

		#region Native

		internal const int MAX_PATH = 260;
		internal const uint SHGFI_ICON = 0x000000100;
		internal const uint SHGFI_DISPLAYNAME = 0x000000200;
		internal const uint SHGFI_ATTRIBUTES = 0x000000800;
		internal const uint SHGFI_LARGEICON = 0x000000000;
		internal const uint SHGFI_SMALLICON = 0x000000001;
		internal const uint SHGFI_PIDL = 0x000000008;
		internal const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
		const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
		const uint FILE_ATTRIBUTE_NORMAL = 0x80;
		const uint FO_DELETE = 0x0003;
		const ushort FOF_ALLOWUNDO = 0x0040;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		struct SHFILEOPSTRUCT
		{
			public IntPtr hwnd;
			public uint wFunc;
			public string pFrom;
			public string pTo;
			public ushort fFlags;
			[MarshalAs(UnmanagedType.Bool)] public bool fAnyOperationsAborted;
			public IntPtr hNameMappings;
			public string lpszProgressTitle;
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, StringBuilder pszPath);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		internal static extern IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

		[DllImport("user32.dll")]
		static extern bool DestroyIcon(IntPtr hIcon);

		#endregion
	}
}
