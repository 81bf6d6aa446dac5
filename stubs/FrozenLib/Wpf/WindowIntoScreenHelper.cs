// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Windows;
using System.Windows.Interop;

namespace FrozenLib.Wpf
{
	/// <summary>
	/// Keeps a window inside the work area of the screen it is on: whenever it is shown, moved or
	/// resized, it is pushed back so that no edge sticks out (the top-left corner wins when the
	/// window is larger than the screen).
	/// </summary>
	public class WindowIntoScreenHelper
	{
		private readonly Window window;

		public WindowIntoScreenHelper(Window window)
		{
			if (window == null)
				throw new ArgumentNullException("window");
			this.window = window;
			window.Loaded += (sender, e) => Apply();
			window.SizeChanged += (sender, e) => Apply();
			window.LocationChanged += (sender, e) => Apply();
		}

		private void Apply()
		{
			var source = PresentationSource.FromVisual(this.window);
			if (source == null || source.CompositionTarget == null || double.IsNaN(this.window.Left) || double.IsNaN(this.window.Top))
				return;
			var handle = new WindowInteropHelper(this.window).Handle;
			var area = System.Windows.Forms.Screen.FromHandle(handle).WorkingArea;
			// The screen gives device pixels; the window's position is in device-independent units.
			var toWpf = source.CompositionTarget.TransformFromDevice;
			var topLeft = toWpf.Transform(new Point(area.Left, area.Top));
			var bottomRight = toWpf.Transform(new Point(area.Right, area.Bottom));

			double left = Math.Max(Math.Min(this.window.Left, bottomRight.X - this.window.ActualWidth), topLeft.X);
			double top = Math.Max(Math.Min(this.window.Top, bottomRight.Y - this.window.ActualHeight), topLeft.Y);
			if (left != this.window.Left)
				this.window.Left = left;
			if (top != this.window.Top)
				this.window.Top = top;
		}
	}
}
