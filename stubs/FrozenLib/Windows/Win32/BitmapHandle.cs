// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Microsoft.Win32.SafeHandles;

namespace FrozenLib.Windows.Win32
{
	/// <summary>
	/// Owns a GDI bitmap handle (HBITMAP) and deletes it when disposed or collected.
	/// </summary>
	public sealed class BitmapHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		public BitmapHandle(IntPtr hBitmap)
			: base(true)
		{
			SetHandle(hBitmap);
		}

		/// <summary>
		/// A frozen copy of the bitmap.
		/// </summary>
		public BitmapSource ToImage()
		{
			var image = Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			image.Freeze();
			return image;
		}

		protected override bool ReleaseHandle()
		{
			return DeleteObject(handle);
		}

		[DllImport("gdi32.dll")]
		static extern bool DeleteObject(IntPtr hObject);
	}
}
