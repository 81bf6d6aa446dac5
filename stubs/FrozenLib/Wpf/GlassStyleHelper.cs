// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace FrozenLib.Wpf
{
	/// <summary>
	/// Extends the DWM glass frame over the whole client area of a window while IsEnabled is set
	/// and desktop composition is on; otherwise the window keeps its own background.
	/// </summary>
	public class GlassStyleHelper
	{
		private const int WM_DWMCOMPOSITIONCHANGED = 0x031E;

		private readonly Window window;
		private readonly Brush background;
		private bool isEnabled;

		public GlassStyleHelper(Window window)
		{
			if (window == null)
				throw new ArgumentNullException("window");
			this.window = window;
			this.background = window.Background;
			// Before the native window exists there is nothing to extend into; Apply runs again
			// once it does.
			window.SourceInitialized += (sender, e) =>
			{
				HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(WndProc);
				Apply();
			};
		}

		public bool IsEnabled
		{
			get { return this.isEnabled; }
			set
			{
				this.isEnabled = value;
				Apply();
			}
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_DWMCOMPOSITIONCHANGED)
				Apply();
			return IntPtr.Zero;
		}

		private void Apply()
		{
			var handle = new WindowInteropHelper(this.window).Handle;
			if (handle == IntPtr.Zero)
				return;
			var source = HwndSource.FromHwnd(handle);
			bool glass = this.isEnabled && IsCompositionEnabled();
			var margins = new MARGINS { Left = glass ? -1 : 0, Right = glass ? -1 : 0, Top = glass ? -1 : 0, Bottom = glass ? -1 : 0 };
			if (glass)
			{
				this.window.Background = Brushes.Transparent;
				source.CompositionTarget.BackgroundColor = Colors.Transparent;
			}
			else
			{
				this.window.Background = this.background;
				source.CompositionTarget.BackgroundColor = SystemColors.WindowColor;
			}
			if (IsCompositionEnabled())
				DwmExtendFrameIntoClientArea(handle, ref margins);
		}

		private static bool IsCompositionEnabled()
		{
			// dwmapi.dll exists from Windows Vista on.
			if (Environment.OSVersion.Version.Major < 6)
				return false;
			bool enabled;
			return DwmIsCompositionEnabled(out enabled) == 0 && enabled;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct MARGINS
		{
			public int Left;
			public int Right;
			public int Top;
			public int Bottom;
		}

		[DllImport("dwmapi.dll")]
		private static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

		[DllImport("dwmapi.dll")]
		private static extern int DwmIsCompositionEnabled(out bool enabled);
	}
}
