using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using FrozenLib.IO;
using FrozenLib.Windows.Com;
using FrozenLib.Windows.Shell;

namespace O2Handler.Windows.Shell
{
	/// <summary>
	/// Shell32 interop helpers. ShellExecute runs a verb on an item id list. CopyFiles copies paths
	/// through SHFileOperation. Both throw when the native call reports failure.
	/// </summary>
	public static class ShellUtilityEx
	{
		// 'SHELLEXECUTEINFO'
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct SHELLEXECUTEINFO
		{
			/// <summary>
			/// Set to the marshalled size of the struct before the call.
			/// </summary>
			public int        cbSize;
			public SEE_MASK   fMask;
			public IntPtr     hwnd;
			public string     lpVerb;
			public string     lpFile;
			public string     lpParameters;
			public string     lpDirectory;
			public int        nShow;
			public IntPtr     hInstApp;
			public IntPtr     lpIDList;
			public string     lpClass;
			public IntPtr     hkeyClass;
			public uint       dwHotKey;

			// union
			public IntPtr hIcon;         // MonitorHandle
			public IntPtr hProcess;
		}

		[DllImport("shell32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);     // 第1引数を拡張しました。

		public static void ShellExecute(ItemIdList itemId, string arguments, string verb, ShowWindowCommands showCmd)
		{
			if (itemId == null)    { throw new ArgumentNullException("itemId"); }
			if (arguments == null) { throw new ArgumentNullException("arguments"); }

			// The id list is copied into COM task memory for the call and freed when the using
			// block ends.
			using (var aidListRef = new CoTaskMemRef(itemId.ToBytes()))
			{
				var info = new SHELLEXECUTEINFO();
				info.cbSize           = Marshal.SizeOf(typeof(SHELLEXECUTEINFO));
				// INVOKEIDLIST (0xC) includes the IDLIST bit (0x4), so lpIDList is both the target
				// and used to invoke the verb. FLAG_NO_UI suppresses error dialogs.
				info.fMask            = SEE_MASK.INVOKEIDLIST | SEE_MASK.FLAG_NO_UI;
				info.lpVerb           = verb;
				info.lpParameters     = arguments;
				info.nShow            = (int)showCmd;
				info.lpIDList         = aidListRef.Value;

				if (ShellExecuteEx(ref info) == false)
				{
					// The parameterless Win32Exception reads the last error, which
					// SetLastError=true preserves.
					throw new Win32Exception();
				}
			}
		}

		[Obsolete(@"LocalPath.Remove")]
		public static void RemoveFile(string fileName)
		{
			if (fileName == null) { throw new ArgumentNullException("fileName"); }

			// Forwards to ShellUtility.Remove after parsing the name into a LocalPath.
			FrozenLib.Windows.Shell.ShellUtility.Remove(LocalPath.Parse(fileName));
		}

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		private struct SHFILEOPSTRUCTW
		{
			public IntPtr            hwnd;
			public FO                wFunc;
			[MarshalAs(UnmanagedType.LPWStr)] public string pFrom;
			[MarshalAs(UnmanagedType.LPWStr)] public string pTo;
			public FOF               fFlags;
			[MarshalAs(UnmanagedType.Bool)]   public bool    fAnyOperationsAborted;
			public IntPtr            hNameMappings;
			[MarshalAs(UnmanagedType.LPWStr)] public string  lpszProgressTitle;
		}

		[DllImport("shell32.dll", CharSet=CharSet.Unicode)]
		static extern int SHFileOperation([In] ref SHFILEOPSTRUCTW lpFileOp);

		private enum FO: uint
		{
			MOVE   = 0x0001,
			COPY   = 0x0002,
			DELETE = 0x0003,
			RENAME = 0x0004,
		}

		[Flags]
		private enum FOF: ushort
		{
			MULTIDESTFILES         = 0x0001,
			CONFIRMMOUSE           = 0x0002,
			SILENT                 = 0x0004, /* don't create progress/report*/
			RENAMEONCOLLISION      = 0x0008,
			NOCONFIRMATION         = 0x0010, /* Don't prompt the user.*/
			WANTMAPPINGHANDLE      = 0x0020, /* Fill in SHFILEOPSTRUCT.hNameMappings
                                              * Must be freed using SHFreeNameMappings*/
			ALLOWUNDO              = 0x0040,
			FILESONLY              = 0x0080, /* on *.*, do only files*/
			SIMPLEPROGRESS         = 0x0100, /* means don't show names of files*/
			NOCONFIRMMKDIR         = 0x0200, /* don't confirm making any needed dirs*/
			NOERRORUI              = 0x0400, /* don't put up error UI*/
			NOCOPYSECURITYATTRIBS  = 0x0800, /* dont copy NT file Security Attributes*/
			NORECURSION            = 0x1000, /* don't recurse into directories.*/
			NO_CONNECTED_ELEMENTS  = 0x2000, /* don't operate on connected elements.*/
			WANTNUKEWARNING        = 0x4000, /* during delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)*/
			NORECURSEREPARSE       = 0x8000, /* treat reparse points as objects, not containers*/
		}

		public static void CopyFiles(IEnumerable<LocalPath> froms, string to)
		{
			if (froms == null) { throw new ArgumentNullException("froms"); }
			if (to    == null) { throw new ArgumentNullException("to"); }

			// Each path is followed by a null. The extra null ends the list, so "a" and "b" become
			// a\0b\0\0. An empty sequence yields just \0.
			var f = new StringBuilder();
			foreach (var item in froms)
			{
				f.Append((string)item);
				f.Append('\0');
			}
			f.Append('\0');		// DOUBLE_NULL
			to += "\0\0";		// DOUBLE_NULL
			
			var info = new SHFILEOPSTRUCTW();
			info.hwnd                 = IntPtr.Zero;
			info.wFunc                = FO.COPY;
			info.pFrom                = f.ToString();
			info.pTo                  = to;
			// No progress UI and no error dialogs; ALLOWUNDO lets the copy be undone.
			info.fFlags               = FOF.SILENT
			                          | FOF.ALLOWUNDO
			                          | FOF.NOERRORUI;
			info.fAnyOperationsAborted = false;
			info.hNameMappings         = IntPtr.Zero;
			info.lpszProgressTitle     = null;
			// Any nonzero return counts as failure.
			if (SHFileOperation(ref info) != 0)
			{
				throw new InvalidOperationException("ファイルのコピーに失敗しました");
			}
		}

		[Flags]
		private enum SEE_MASK : uint
		{
			CLASSNAME          = 0x00000001,
			/// <summary>
			/// CLASSKEY (0x3) contains the CLASSNAME bit (0x1).
			/// </summary>
			CLASSKEY           = 0x00000003,
			IDLIST             = 0x00000004,
			INVOKEIDLIST       = 0x0000000C,   // INVOKEIDLIST ‚IDLIST
			ICON               = 0x00000010,
			HOTKEY             = 0x00000020,
			NOCLOSEPROCESS     = 0x00000040,
			CONNECTNETDRV      = 0x00000080,
			FLAG_DDEWAIT       = 0x00000100,
			DOENVSUBST         = 0x00000200,
			FLAG_NO_UI         = 0x00000400,
			UNICODE            = 0x00004000,
			NO_CONSOLE         = 0x00008000,
			ASYNCOK            = 0x00100000,
			HMONITOR           = 0x00200000,
			NOZONECHECKS       = 0x00800000,
			NOQUERYCLASSSTORE  = 0x01000000,
			WAITFORINPUTIDLE   = 0x02000000,
			FLAG_LOG_USAGE     = 0x04000000,
		}
	}
}
