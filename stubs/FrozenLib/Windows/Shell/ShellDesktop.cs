// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using FrozenLib.IO;
using FrozenLib.Threading;
using FrozenLib.Windows.Com;
using FrozenLib.Windows.Win32;

namespace FrozenLib.Windows.Shell
{
	/// <summary>
	/// The shell's desktop, root of the shell namespace: enumerates its items and finds an item by
	/// its absolute id list. The shell objects are made per call on the calling thread, so the
	/// desktop may be used from any thread (icons and menus want an STA thread).
	/// </summary>
	public sealed class ShellDesktop : IEnumerable<ShellNode>, IDisposable
	{
		public ShellDesktop()
		{
		}

		/// <summary>
		/// The thread given is the STA thread that the owner loads its nodes' icons on; the
		/// desktop itself makes its shell objects on the calling thread, so it keeps none.
		/// </summary>
		public ShellDesktop(IAsyncThread thread)
		{
		}

		public ShellNode Root
		{
			get { return new ShellNode(new ItemIdList(new byte[0][])); }
		}

		/// <summary>
		/// The item of the absolute id list, or null when the shell knows no such item.
		/// </summary>
		public ShellNode this[ItemIdList id]
		{
			get
			{
				if (id == null) throw new ArgumentNullException("id");
				var node = new ShellNode(id);
				return node.Exists ? node : null;
			}
		}

		public IEnumerator<ShellNode> GetEnumerator()
		{
			return Root.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// One item of the shell namespace by its absolute id list; a folder item enumerates the items
	/// inside it (hidden ones left out).
	/// </summary>
	public sealed class ShellNode : IEnumerable<ShellNode>
	{
		readonly ItemIdList id;

		internal ShellNode(ItemIdList id)
		{
			this.id = id;
		}

		public ItemIdList ItemIdList
		{
			get { return id; }
		}

		internal bool Exists
		{
			get
			{
				ShellUtility.SHFILEINFO info;
				return GetInfo(ShellUtility.SHGFI_ATTRIBUTES, out info);
			}
		}

		/// <summary>
		/// The name the shell shows for the item.
		/// </summary>
		public string Name
		{
			get
			{
				ShellUtility.SHFILEINFO info;
				return GetInfo(ShellUtility.SHGFI_DISPLAYNAME, out info) ? info.szDisplayName : string.Empty;
			}
		}

		/// <summary>
		/// The item's file system path, or null when it has none (virtual items).
		/// </summary>
		public LocalPath FilePath
		{
			get
			{
				var path = new StringBuilder(ShellUtility.MAX_PATH);
				using (var pidl = new CoTaskMemRef(id.ToBytes()))
				{
					return SHGetPathFromIDList(pidl.Value, path) ? LocalPath.TryParse(path.ToString()) : null;
				}
			}
		}

		public bool IsFolder
		{
			get
			{
				ShellUtility.SHFILEINFO info;
				return GetInfo(ShellUtility.SHGFI_ATTRIBUTES, out info) && (info.dwAttributes & SFGAO_FOLDER) != 0;
			}
		}

		public IEnumerator<ShellNode> GetEnumerator()
		{
			return GetSubNodes().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		List<ShellNode> GetSubNodes()
		{
			var result = new List<ShellNode>();
			var folder = BindToFolder(id);
			try
			{
				IEnumIDList items;
				if (folder.EnumObjects(IntPtr.Zero, SHCONTF_FOLDERS | SHCONTF_NONFOLDERS, out items) != 0 || items == null)
					return result;
				try
				{
					IntPtr child;
					uint fetched;
					while (items.Next(1, out child, out fetched) == 0 && fetched == 1)
					{
						try
						{
							result.Add(new ShellNode(id / ItemIdList.FromPidl(child)));
						}
						finally
						{
							Marshal.FreeCoTaskMem(child);
						}
					}
				}
				finally
				{
					Marshal.ReleaseComObject(items);
				}
			}
			finally
			{
				Marshal.ReleaseComObject(folder);
			}
			return result;
		}

		public BitmapSource GetIcon(Size size)
		{
			ShellUtility.SHFILEINFO info;
			var flags = ShellUtility.SHGFI_ICON | (IconSizeExt.FromSize(size) == IconSize.Small ? ShellUtility.SHGFI_SMALLICON : ShellUtility.SHGFI_LARGEICON);
			if (!GetInfo(flags, out info)) return null;
			return ShellUtility.IconToImage(info.hIcon);
		}

		/// <summary>
		/// The thumbnail the shell makes for the item (Windows Vista and later), fitted to the size;
		/// null when it has none.
		/// </summary>
		public BitmapSource GetThumbnail(Size size)
		{
			using (var pidl = new CoTaskMemRef(id.ToBytes()))
			{
				IShellItemImageFactory factory;
				var iid = typeof(IShellItemImageFactory).GUID;
				if (SHCreateItemFromIDList(pidl.Value, ref iid, out factory) != 0) return null;
				try
				{
					IntPtr hBitmap;
					if (factory.GetImage(new Int32Size(size), SIIGBF_RESIZETOFIT | SIIGBF_THUMBNAILONLY, out hBitmap) != 0) return null;
					using (var bitmap = new BitmapHandle(hBitmap))
					{
						return bitmap.ToImage();
					}
				}
				finally
				{
					Marshal.ReleaseComObject(factory);
				}
			}
		}

		/// <summary>
		/// Shows the shell's context menu of the items (all in one folder) at the screen point and
		/// runs the command chosen.
		/// </summary>
		public static void PopupContextMenu(Window owner, Int32Point point, params ShellNode[] nodes)
		{
			if (owner == null) throw new ArgumentNullException("owner");
			if (nodes == null) throw new ArgumentNullException("nodes");
			if (nodes.Length == 0) return;
			if (nodes.Any(i => i.id.Count == 0)) throw new ArgumentException("The desktop itself has no item menu.", "nodes");

			var parentItems = nodes[0].id.Items.Take(nodes[0].id.Count - 1).ToArray();
			if (nodes.Any(i => !i.id.Items.Take(i.id.Count - 1).SequenceEqual(parentItems, ByteArrayComparer.Instance)))
				throw new ArgumentException("The items are not in one folder.", "nodes");

			var hwnd = new WindowInteropHelper(owner).Handle;
			var children = nodes.Select(i => new CoTaskMemRef(new ItemIdList(new[] { i.id.Items[i.id.Count - 1] }).ToBytes())).ToArray();
			var folder = BindToFolder(new ItemIdList(parentItems));
			object menuObject = null;
			var hMenu = IntPtr.Zero;
			try
			{
				var iid = typeof(IContextMenu).GUID;
				folder.GetUIObjectOf(hwnd, (uint)children.Length, children.Select(i => i.Value).ToArray(), ref iid, IntPtr.Zero, out menuObject);
				var menu = (IContextMenu)menuObject;
				hMenu = CreatePopupMenu();
				Marshal.ThrowExceptionForHR(menu.QueryContextMenu(hMenu, 0, FirstCommand, 0x7FFF, CMF_NORMAL));
				var command = TrackPopupMenuEx(hMenu, TPM_RETURNCMD, point.X, point.Y, hwnd, IntPtr.Zero);
				if (command >= FirstCommand)
				{
					var invoke = new CMINVOKECOMMANDINFO
					{
						cbSize = Marshal.SizeOf(typeof(CMINVOKECOMMANDINFO)),
						hwnd = hwnd,
						lpVerb = new IntPtr(command - FirstCommand),
						nShow = SW_SHOWNORMAL,
					};
					menu.InvokeCommand(ref invoke);
				}
			}
			finally
			{
				if (hMenu != IntPtr.Zero) DestroyMenu(hMenu);
				if (menuObject != null) Marshal.ReleaseComObject(menuObject);
				Marshal.ReleaseComObject(folder);
				foreach (var i in children) i.Dispose();
			}
		}

		public override string ToString()
		{
			return Name;
		}

		bool GetInfo(uint flags, out ShellUtility.SHFILEINFO info)
		{
			info = new ShellUtility.SHFILEINFO();
			using (var pidl = new CoTaskMemRef(id.ToBytes()))
			{
				return ShellUtility.SHGetFileInfo(pidl.Value, 0, ref info, (uint)Marshal.SizeOf(info), flags | ShellUtility.SHGFI_PIDL) != IntPtr.Zero;
			}
		}

		/// <summary>
		/// The folder object of the item; the caller releases it.
		/// </summary>
		static IShellFolder BindToFolder(ItemIdList folderId)
		{
			IShellFolder desktop;
			Marshal.ThrowExceptionForHR(SHGetDesktopFolder(out desktop));
			if (folderId.Count == 0) return desktop;
			try
			{
				using (var pidl = new CoTaskMemRef(folderId.ToBytes()))
				{
					var iid = typeof(IShellFolder).GUID;
					object folder;
					desktop.BindToObject(pidl.Value, IntPtr.Zero, ref iid, out folder);
					return (IShellFolder)folder;
				}
			}
			finally
			{
				Marshal.ReleaseComObject(desktop);
			}
		}

		sealed class ByteArrayComparer : IEqualityComparer<byte[]>
		{
			public static readonly ByteArrayComparer Instance = new ByteArrayComparer();

			public bool Equals(byte[] x, byte[] y)
			{
				return x.SequenceEqual(y);
			}

			public int GetHashCode(byte[] obj)
			{
				return obj.Length;
			}
		}

		#region Native

		const uint SFGAO_FOLDER = 0x20000000;
		const uint SHCONTF_FOLDERS = 0x20;
		const uint SHCONTF_NONFOLDERS = 0x40;
		const uint SIIGBF_RESIZETOFIT = 0x00;
		const uint SIIGBF_THUMBNAILONLY = 0x08;
		const uint FirstCommand = 1;
		const uint CMF_NORMAL = 0;
		const uint TPM_RETURNCMD = 0x0100;
		const int SW_SHOWNORMAL = 1;

		[StructLayout(LayoutKind.Sequential)]
		struct CMINVOKECOMMANDINFO
		{
			public int cbSize;
			public uint fMask;
			public IntPtr hwnd;
			public IntPtr lpVerb;
			[MarshalAs(UnmanagedType.LPStr)] public string lpParameters;
			[MarshalAs(UnmanagedType.LPStr)] public string lpDirectory;
			public int nShow;
			public uint dwHotKey;
			public IntPtr hIcon;
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E6-0000-0000-C000-000000000046")]
		interface IShellFolder
		{
			void ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, IntPtr pchEaten, out IntPtr ppidl, IntPtr pdwAttributes);
			[PreserveSig] int EnumObjects(IntPtr hwnd, uint grfFlags, out IEnumIDList ppenumIDList);
			void BindToObject(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);
			void BindToStorage(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);
			[PreserveSig] int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
			void CreateViewObject(IntPtr hwndOwner, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);
			void GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref uint rgfInOut);
			void GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, [In] ref Guid riid, IntPtr rgfReserved, [MarshalAs(UnmanagedType.Interface)] out object ppv);
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F2-0000-0000-C000-000000000046")]
		interface IEnumIDList
		{
			[PreserveSig] int Next(uint celt, out IntPtr rgelt, out uint pceltFetched);
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E4-0000-0000-C000-000000000046")]
		interface IContextMenu
		{
			[PreserveSig] int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
			void InvokeCommand(ref CMINVOKECOMMANDINFO pici);
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
		interface IShellItemImageFactory
		{
			[PreserveSig] int GetImage(Int32Size size, uint flags, out IntPtr phbm);
		}

		[DllImport("shell32.dll")]
		static extern int SHGetDesktopFolder(out IShellFolder ppshf);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

		[DllImport("shell32.dll")]
		static extern int SHCreateItemFromIDList(IntPtr pidl, [In] ref Guid riid, out IShellItemImageFactory ppv);

		[DllImport("user32.dll")]
		static extern IntPtr CreatePopupMenu();

		[DllImport("user32.dll")]
		static extern bool DestroyMenu(IntPtr hMenu);

		[DllImport("user32.dll")]
		static extern uint TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);

		#endregion
	}
}
