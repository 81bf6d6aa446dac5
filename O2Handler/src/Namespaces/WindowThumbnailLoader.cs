/*
 * Captures a window's contents as a bitmap-backed image loader. FromWindow returns null for
 * layered windows and for handles that are no longer windows, so callers must check the result for
 * null.
 */
using FrozenLib.Windows.Win32;
using O2Lib.Components;
using W = FrozenLib.Windows.Win32.WindowHandle;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing;

namespace O2Handler.Namespaces
{
	public class WindowThumbnailLoader : BitmapLoaderBase
	{
		private readonly WindowHandle window;

		public static WindowThumbnailLoader FromWindow(WindowHandle window)
		{
			if ((window.StyleEx & W.WS_EX.LAYERED) != 0 || !window.IsWindow)
			{
				return null;
			}

			return new WindowThumbnailLoader(window);
		}

		private WindowThumbnailLoader(WindowHandle window)
		{
			this.window = window;
		}

		/// <summary>
		/// The requested size is ignored. The window is printed into a GDI bitmap sized to its
		/// current bounds, and the HBITMAP is then converted to a WPF image.
		/// </summary>
		protected override BitmapSource LoadBitmap(System.Windows.Size size)
		{
			var bounds = window.Bounds;

			using (var rawBitmap = new Bitmap(bounds.Width, bounds.Height))
			{
				using (var graphics = Graphics.FromImage(rawBitmap))
				{
					window.Print(graphics.GetHdc(), false);
				}

				var bitmapHandle = new BitmapHandle(rawBitmap.GetHbitmap());
				return bitmapHandle.ToImage();
			}
		}
	}
}
