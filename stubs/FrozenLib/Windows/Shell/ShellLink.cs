// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using FrozenLib.IO;

namespace FrozenLib.Windows.Shell
{
	/// <summary>
	/// A shell shortcut (.lnk) through the shell's ShellLink object (IShellLinkW, IPersistFile).
	/// Strings are empty, not null, when the shortcut has no such value.
	/// </summary>
	public sealed class ShellLink : IDisposable
	{
		/// <summary>
		/// The show commands a shortcut can start its target with.
		/// </summary>
		public enum ShowCmds
		{
			SW_SHOWNORMAL = 1,
			SW_SHOWMAXIMIZED = 3,
			SW_SHOWMINNOACTIVE = 7,
		}

		const int MaxLength = 32768;
		const uint SLGP_RAWPATH = 0x4;
		const int STGM_READ = 0;

		IShellLinkW link;

		public ShellLink()
		{
			link = (IShellLinkW)new CShellLink();
		}

		public static ShellLink LoadFrom(LocalPath filePath)
		{
			if (filePath == null) throw new ArgumentNullException("filePath");
			var result = new ShellLink();
			try
			{
				((IPersistFile)result.link).Load(filePath, STGM_READ);
			}
			catch
			{
				result.Dispose();
				throw;
			}
			return result;
		}

		public void SaveTo(LocalPath filePath)
		{
			if (filePath == null) throw new ArgumentNullException("filePath");
			((IPersistFile)Link).Save(filePath, true);
		}

		IShellLinkW Link
		{
			get
			{
				if (link == null) throw new ObjectDisposedException("ShellLink");
				return link;
			}
		}

		/// <summary>
		/// The text that read writes into a buffer of MaxLength characters.
		/// </summary>
		static string ReadText(Action<StringBuilder, int> read)
		{
			var text = new StringBuilder(MaxLength);
			read(text, text.Capacity);
			return text.ToString();
		}

		/// <summary>
		/// The target as stored, environment variables unexpanded.
		/// </summary>
		public string Path
		{
			get { return ReadText((text, cch) => Link.GetPath(text, cch, IntPtr.Zero, SLGP_RAWPATH)); }
			set { Link.SetPath(value ?? string.Empty); }
		}

		/// <summary>
		/// The target with its environment variables expanded.
		/// </summary>
		public string ExpandedPath
		{
			get { return Environment.ExpandEnvironmentVariables(Path); }
		}

		public string Arguments
		{
			get { return ReadText(Link.GetArguments); }
			set { Link.SetArguments(value ?? string.Empty); }
		}

		public string WorkingDirectory
		{
			get { return ReadText(Link.GetWorkingDirectory); }
			set { Link.SetWorkingDirectory(value ?? string.Empty); }
		}

		public string Description
		{
			get { return ReadText(Link.GetDescription); }
			set { Link.SetDescription(value ?? string.Empty); }
		}

		public ShowCmds ShowCmd
		{
			get
			{
				int value;
				Link.GetShowCmd(out value);
				return (ShowCmds)value;
			}
			set { Link.SetShowCmd((int)value); }
		}

		/// <summary>
		/// Empty when the shortcut sets no icon (the target's own icon is shown then).
		/// </summary>
		public string IconPath
		{
			get { return ReadText((text, cch) => Link.GetIconLocation(text, cch, out _)); }
			set { Link.SetIconLocation(value ?? string.Empty, IconIndex); }
		}

		public int IconIndex
		{
			get
			{
				var text = new StringBuilder(MaxLength);
				int index;
				Link.GetIconLocation(text, text.Capacity, out index);
				return index;
			}
			set { Link.SetIconLocation(IconPath, value); }
		}

		public void Dispose()
		{
			if (link == null) return;
			Marshal.FinalReleaseComObject(link);
			link = null;
		}

		[ComImport, Guid("00021401-0000-0000-C000-000000000046")]
		class CShellLink
		{
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
		interface IShellLinkW
		{
			void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
			void GetIDList(out IntPtr ppidl);
			void SetIDList(IntPtr pidl);
			void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
			void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
			void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
			void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
			void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
			void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
			void GetHotkey(out short pwHotkey);
			void SetHotkey(short wHotkey);
			void GetShowCmd(out int piShowCmd);
			void SetShowCmd(int iShowCmd);
			void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
			void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
			void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);
			void Resolve(IntPtr hwnd, uint fFlags);
			void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
		}
	}
}
