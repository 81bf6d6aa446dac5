// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.ComponentModel;
using System.Windows;

namespace FrozenLib.Wpf
{
	/// <summary>
	/// Turns the user's closing of a window (the close box, Alt+F4) into hiding it; only Close on
	/// this helper really closes the window.
	/// </summary>
	public class HideOnCloseHelper
	{
		private readonly Window window;
		private bool isClosing;

		public HideOnCloseHelper(Window window)
		{
			if (window == null)
				throw new ArgumentNullException("window");
			this.window = window;
			window.Closing += window_Closing;
		}

		public void Close()
		{
			this.isClosing = true;
			this.window.Close();
		}

		private void window_Closing(object sender, CancelEventArgs e)
		{
			if (this.isClosing)
				return;
			e.Cancel = true;
			this.window.Hide();
		}
	}
}
