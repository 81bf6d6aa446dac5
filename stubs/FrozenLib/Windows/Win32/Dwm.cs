// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace FrozenLib.Windows.Win32
{
	/// <summary>
	/// Desktop Window Manager state (Windows Vista and later).
	/// </summary>
	public static class DwmApi
	{
		const int WM_DWMCOMPOSITIONCHANGED = 0x031E;

		static HwndSource listener;
		static EventHandler compositionChanged;

		public static bool IsSupported
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
		}

		public static bool IsCompositionEnabled
		{
			get
			{
				if (!IsSupported) return false;
				bool enabled;
				return DwmIsCompositionEnabled(out enabled) == 0 && enabled;
			}
		}

		/// <summary>
		/// Raised on the thread of the first subscriber, from a hidden window that receives the
		/// composition-changed broadcast.
		/// </summary>
		public static event EventHandler IsCompositionEnabledChanged
		{
			add
			{
				if (listener == null && IsSupported)
				{
					listener = new HwndSource(new HwndSourceParameters("DwmApi") { WindowStyle = 0 });
					listener.AddHook(Listener_WndProc);
				}
				compositionChanged += value;
			}
			remove
			{
				compositionChanged -= value;
			}
		}

		static IntPtr Listener_WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_DWMCOMPOSITIONCHANGED && compositionChanged != null)
				compositionChanged(null, EventArgs.Empty);
			return IntPtr.Zero;
		}

		[DllImport("dwmapi.dll")]
		static extern int DwmIsCompositionEnabled(out bool enabled);
	}

	/// <summary>
	/// A live thumbnail of one window drawn by the DWM into another; unregistered on Dispose.
	/// </summary>
	public sealed class DwmThumbnail : IDisposable
	{
		/// <summary>
		/// Only the members that are set are applied by Update.
		/// </summary>
		public class Properties
		{
			public RECT? RectDestination { get; set; }
			/// <summary>From 0 (transparent) to 1 (opaque).</summary>
			public double? Opacity { get; set; }
			public bool? Visible { get; set; }
		}

		IntPtr thumbnail;

		public DwmThumbnail(IntPtr destinationWindow, IntPtr sourceWindow)
		{
			Marshal.ThrowExceptionForHR(DwmRegisterThumbnail(destinationWindow, sourceWindow, out thumbnail));
		}

		public Int32Size ThumbnailSourceSize
		{
			get
			{
				Int32Size size;
				Marshal.ThrowExceptionForHR(DwmQueryThumbnailSourceSize(thumbnail, out size));
				return size;
			}
		}

		public void Update(Properties properties)
		{
			if (properties == null) throw new ArgumentNullException("properties");
			var native = new DWM_THUMBNAIL_PROPERTIES();
			if (properties.RectDestination.HasValue)
			{
				native.dwFlags |= DWM_TNP_RECTDESTINATION;
				native.rcDestination = properties.RectDestination.Value;
			}
			if (properties.Opacity.HasValue)
			{
				native.dwFlags |= DWM_TNP_OPACITY;
				native.opacity = (byte)Math.Round(Math.Max(0, Math.Min(1, properties.Opacity.Value)) * 255);
			}
			if (properties.Visible.HasValue)
			{
				native.dwFlags |= DWM_TNP_VISIBLE;
				native.fVisible = properties.Visible.Value;
			}
			Marshal.ThrowExceptionForHR(DwmUpdateThumbnailProperties(thumbnail, ref native));
		}

		public void Dispose()
		{
			if (thumbnail == IntPtr.Zero) return;
			DwmUnregisterThumbnail(thumbnail);
			thumbnail = IntPtr.Zero;
		}

		const uint DWM_TNP_RECTDESTINATION = 0x01;
		const uint DWM_TNP_OPACITY = 0x04;
		const uint DWM_TNP_VISIBLE = 0x08;

		// dwmapi.h declares its structs under pshpack1.h: packed, no padding after opacity.
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		struct DWM_THUMBNAIL_PROPERTIES
		{
			public uint dwFlags;
			public RECT rcDestination;
			public RECT rcSource;
			public byte opacity;
			[MarshalAs(UnmanagedType.Bool)] public bool fVisible;
			[MarshalAs(UnmanagedType.Bool)] public bool fSourceClientAreaOnly;
		}

		[DllImport("dwmapi.dll")]
		static extern int DwmRegisterThumbnail(IntPtr hwndDestination, IntPtr hwndSource, out IntPtr phThumbnailId);

		[DllImport("dwmapi.dll")]
		static extern int DwmUnregisterThumbnail(IntPtr hThumbnailId);

		[DllImport("dwmapi.dll")]
		static extern int DwmQueryThumbnailSourceSize(IntPtr hThumbnail, out Int32Size pSize);

		[DllImport("dwmapi.dll")]
		static extern int DwmUpdateThumbnailProperties(IntPtr hThumbnailId, ref DWM_THUMBNAIL_PROPERTIES ptnProperties);
	}
}
