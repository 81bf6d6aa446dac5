// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FrozenLib.Wpf
{
	public static class TabControlUtility
	{
		/// <summary>
		/// Lets Ctrl+PageDown / Ctrl+Tab move to the next tab and Ctrl+PageUp / Ctrl+Shift+Tab to
		/// the previous one from anywhere inside the tab control, skipping hidden or disabled
		/// tabs and wrapping at the ends.
		/// </summary>
		public static void AttachTabMoveKeyEvent(this TabControl tabControl)
		{
			tabControl.PreviewKeyDown += (sender, e) =>
			{
				if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
					return;
				int step;
				if (e.Key == Key.PageDown)
					step = 1;
				else if (e.Key == Key.PageUp)
					step = -1;
				else if (e.Key == Key.Tab)
					step = (Keyboard.Modifiers & ModifierKeys.Shift) == 0 ? 1 : -1;
				else
					return;
				int count = tabControl.Items.Count;
				for (int i = 1; i < count; i++)
				{
					int index = ((tabControl.SelectedIndex + step * i) % count + count) % count;
					var item = tabControl.ItemContainerGenerator.ContainerFromIndex(index) as TabItem;
					if (item == null || item.Visibility != Visibility.Visible || !item.IsEnabled)
						continue;
					tabControl.SelectedIndex = index;
					item.Focus();
					e.Handled = true;
					return;
				}
			};
		}
	}
}
