// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace FrozenLib.Windows.Win32
{
	public enum IconSize
	{
		Small,
		Large,
	}

	public static class IconSizeExt
	{
		/// <summary>
		/// Small when the size fits the system's small icon, Large otherwise.
		/// </summary>
		public static IconSize FromSize(Size size)
		{
			return size.Width <= SystemParameters.SmallIconWidth && size.Height <= SystemParameters.SmallIconHeight
				? IconSize.Small
				: IconSize.Large;
		}
	}

	/// <summary>
	/// A top-level window by its handle (HWND).
	/// </summary>
	public sealed class WindowHandle
	{
		[Flags]
		public enum WS_EX : uint
		{
			TOOLWINDOW = 0x00000080,
			APPWINDOW = 0x00040000,
			LAYERED = 0x00080000,
		}

		readonly IntPtr handle;

		public WindowHandle(IntPtr handle)
		{
			this.handle = handle;
		}

		public IntPtr Handle
		{
			get { return handle; }
		}

		/// <summary>
		/// The top-level windows, in Z order.
		/// </summary>
		public static WindowHandle[] GetWindows()
		{
			var result = new List<WindowHandle>();
			EnumWindows((hWnd, lParam) => { result.Add(new WindowHandle(hWnd)); return true; }, IntPtr.Zero);
			return result.ToArray();
		}

		public bool IsWindow
		{
			get { return NativeMethods.IsWindow(handle); }
		}

		public bool IsVisible
		{
			get { return IsWindowVisible(handle); }
		}

		public WS_EX StyleEx
		{
			get { return (WS_EX)(uint)GetWindowLong(handle, GWL_EXSTYLE); }
		}

		/// <summary>
		/// A window that the task bar shows: visible, and either marked as an application window
		/// or neither owned nor a tool window.
		/// </summary>
		public bool IsTaskWindow
		{
			get
			{
				if (!IsVisible) return false;
				var style = StyleEx;
				if ((style & WS_EX.APPWINDOW) != 0) return true;
				return GetWindow(handle, GW_OWNER) == IntPtr.Zero && (style & WS_EX.TOOLWINDOW) == 0;
			}
		}

		public int ProcessId
		{
			get
			{
				uint processId;
				GetWindowThreadProcessId(handle, out processId);
				return (int)processId;
			}
		}

		public string Text
		{
			get
			{
				var text = new StringBuilder(GetWindowTextLength(handle) + 1);
				GetWindowText(handle, text, text.Capacity);
				return text.ToString();
			}
		}

		/// <summary>
		/// The window's rectangle on the screen.
		/// </summary>
		public RECT Bounds
		{
			get
			{
				RECT rect;
				if (!GetWindowRect(handle, out rect)) throw new System.ComponentModel.Win32Exception();
				return rect;
			}
		}

		/// <summary>
		/// Restores a minimized window and brings it to the front.
		/// </summary>
		public void Activate()
		{
			if (IsIconic(handle)) ShowWindow(handle, SW_RESTORE);
			SetForegroundWindow(handle);
		}

		/// <summary>
		/// Asks the window to close, as its close button does.
		/// </summary>
		public void Close()
		{
			PostMessage(handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
		}

		/// <summary>
		/// Draws the window into the device context.
		/// </summary>
		public void Print(IntPtr hdc, bool clientOnly)
		{
			if (!PrintWindow(handle, hdc, clientOnly ? PW_CLIENTONLY : 0u)) throw new System.ComponentModel.Win32Exception();
		}

		/// <summary>
		/// The window's own icon, else its class icon; null when it has none.
		/// </summary>
		public BitmapSource GetIcon(IconSize size)
		{
			IntPtr hIcon;
			var large = size == IconSize.Large;
			SendMessageTimeout(handle, WM_GETICON, new IntPtr(large ? ICON_BIG : ICON_SMALL2), IntPtr.Zero, SMTO_ABORTIFHUNG, 500, out hIcon);
			if (hIcon == IntPtr.Zero) hIcon = GetClassLongPtr(handle, large ? GCLP_HICON : GCLP_HICONSM);
			if (hIcon == IntPtr.Zero) return null;
			// The icon belongs to the window, so it is copied and not destroyed.
			var image = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			image.Freeze();
			return image;
		}

		public override string ToString()
		{
			return handle.ToInt64().ToString();
		}

		#region Native

		const int GWL_EXSTYLE = -20;
		const uint GW_OWNER = 4;
		const int SW_RESTORE = 9;
		const uint WM_CLOSE = 0x0010;
		const uint WM_GETICON = 0x007F;
		const int ICON_BIG = 1;
		const int ICON_SMALL2 = 2;
		const int GCLP_HICON = -14;
		const int GCLP_HICONSM = -34;
		const uint SMTO_ABORTIFHUNG = 0x0002;
		const uint PW_CLIENTONLY = 1;

		delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		static class NativeMethods
		{
			[DllImport("user32.dll")]
			public static extern bool IsWindow(IntPtr hWnd);
		}

		[DllImport("user32.dll")]
		static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

		[DllImport("user32.dll")]
		static extern bool IsWindowVisible(IntPtr hWnd);

		[DllImport("user32.dll")]
		static extern bool IsIconic(IntPtr hWnd);

		[DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
		static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll")]
		static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

		[DllImport("user32.dll")]
		static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern int GetWindowTextLength(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		[DllImport("user32.dll", SetLastError = true)]
		static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

		[DllImport("user32.dll")]
		static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", SetLastError = true)]
		static extern bool PrintWindow(IntPtr hWnd, IntPtr hdc, uint nFlags);

		[DllImport("user32.dll")]
		static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, uint fuFlags, uint uTimeout, out IntPtr lpdwResult);

		static IntPtr GetClassLongPtr(IntPtr hWnd, int nIndex)
		{
			return IntPtr.Size == 8 ? GetClassLongPtr64(hWnd, nIndex) : new IntPtr(GetClassLong32(hWnd, nIndex));
		}

		[DllImport("user32.dll", EntryPoint = "GetClassLongPtrW")]
		static extern IntPtr GetClassLongPtr64(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll", EntryPoint = "GetClassLongW")]
		static extern int GetClassLong32(IntPtr hWnd, int nIndex);

		#endregion
	}
}
