/*
 * Shows one finder result as an icon, a line-UI element and the full name. Selection and focus on
 * the source item decide the line-UI text color and the row background. The control listens to the
 * source's change events only while it is loaded. It redraws on load and on each change.
 */
using System;
using System.Windows;
using System.Windows.Media;
using O2Lib;
using FrozenLib.Model.UIModel;
using FrozenLib.Wpf;

namespace O2Handler.Wpf.Common
{
	public partial class FinderResultControl
	{
		private readonly IListUIItem<FinderResult> source;
		private readonly Brush brushFocused;
		private readonly Brush brushFocusedLineUIText;
		
		public FinderResultControl(IListUIItem<FinderResult> source)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			
			InitializeComponent();

			// The blend weights favor the second color, so the focus background stays close to the
			// window color with a trace of the highlight color.
			var blendedHighlightColor = ColorUtility.Blend(SystemColors.HighlightColor, 1.5, SystemColors.WindowColor, 7);
			var blendedLineUIColor = ColorUtility.Blend(SystemColors.HighlightTextColor, 7, SystemColors.HotTrackColor, 1);
			brushFocused = new SolidColorBrush(blendedHighlightColor);
			brushFocusedLineUIText = new SolidColorBrush(blendedLineUIColor);

			Loaded += new RoutedEventHandler(this_Loaded);
			Unloaded += new RoutedEventHandler(this_Unloaded);

			var item = source.Value;
			this.source = source;
			this.nodeIcon.Node = item.Node;
			this.nodeLineUI.Node = item.Node;
			this.nodeText.Text = item.FullName;
			// The first paint happens before the control is loaded, so the initial state shows
			// without waiting for an event.
			UpdateDisplay();
		}

		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			// Subscribing on Loaded and unsubscribing on Unloaded limits the source's hold on the
			// control to the time it is loaded. The refresh catches changes made while it was
			// unloaded.
			source.IsSelectedChanged += new EventHandler(source_IsSelectedChanged);
			source.IsFocusedChanged += new EventHandler(source_IsFocusedChanged);
			UpdateDisplay();
		}

		private void this_Unloaded(object sender, RoutedEventArgs e)
		{
			source.IsSelectedChanged -= new EventHandler(source_IsSelectedChanged);
			source.IsFocusedChanged -= new EventHandler(source_IsFocusedChanged);
		}

		private void source_IsSelectedChanged(object sender, EventArgs e)
		{
			UpdateDisplay();
		}

		private void source_IsFocusedChanged(object sender, EventArgs e)
		{
			UpdateDisplay();
		}

		private void UpdateDisplay()
		{
			if(source.IsSelected)
				this.nodeLineUI.Foreground = brushFocusedLineUIText;
			else
				this.nodeLineUI.Foreground = SystemColors.ControlDarkBrush;
			// The focus background is drawn only for an item that is focused but not selected. A
			// selected item keeps a null background and is marked by the line-UI color instead.
			if (!source.IsSelected && source.IsFocused)
				this.Background = brushFocused;
			else
				this.Background = null;
		}

		/// <summary>
		/// Returns the center of the icon in screen coordinates, for use as the context menu's
		/// anchor.
		/// </summary>
		public Point GetDefaultContextMenuLocation()
		{
			var point = new Point(nodeIcon.ActualWidth / 2, nodeIcon.ActualHeight / 2);
			return nodeIcon.PointToScreen(point);
		}
	}
}
