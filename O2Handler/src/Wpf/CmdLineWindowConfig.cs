/*
 * Holds the stored settings of the command-line window: width and height limits, a saved position,
 * two display durations, and the preview and glass flags. Each setter rejects out-of-range values.
 * Save records the window's top-left corner into Location, and Restore applies it back. Restore
 * moves the window only after Save has run or Location has been loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using FrozenLib;
using FrozenLib.Collections;
using FrozenLib.IO;
using FrozenLib.IO.SerializableTypes;
using FrozenLib.Model.UIModel;
using FrozenLib.Wpf;
using O2Handler.Components;
using O2Handler.Wpf.PreviewUIs;
using O2Handler.Windows.Native;
using O2Handler.Wpf.Common;
using O2Lib;
using O2Handler.Components.KeyCommands;

namespace O2Handler.Wpf
{
	using O=NodeProperties;

	public class CmdLineWindowConfig : DeepCloneable<CmdLineWindowConfig>
	{
		private int minWidth = 300;
		public int MinWidth
		{
			get { return minWidth; }
			set
			{
				// Each limit is checked on its own. MinWidth may be zero, while both max values
				// must be positive.
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");
				minWidth = value;
			}
		}
		private int maxWidth = 800;
		public int MaxWidth
		{
			get { return maxWidth; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("value");
				maxWidth = value;
			}
		}
		private int maxHeight = 600;
		public int MaxHeight
		{
			get { return maxHeight; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("value");
				maxHeight = value;
			}
		}
		/// <summary>
		/// Null means no saved position, in which case Restore leaves the window's startup
		/// placement alone.
		/// </summary>
		public Nullable<Point> Location = null;
		private TimeSpanXml showTabsTime = TimeSpan.FromSeconds(2);
		public TimeSpanXml ShowTabsTime
		{
			get { return showTabsTime; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// A zero duration is accepted; only negative spans are rejected.
				if (value.Value < TimeSpan.Zero)
					throw new ArgumentOutOfRangeException("value");
				showTabsTime = value;
			}
		}
		private TimeSpanXml showErrorTime = TimeSpan.FromSeconds(5);
		public TimeSpanXml ShowErrorTime
		{
			get { return showErrorTime; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (value.Value < TimeSpan.Zero)
					throw new ArgumentOutOfRangeException("value");
				showErrorTime = value;
			}
		}
		private bool previewEnabled = false;
		public bool PreviewEnabled
		{
			get { return previewEnabled; }
			set { previewEnabled = value; }
		}
		private bool glassStyleEnabled = true;
		public bool GlassStyleEnabled
		{
			get { return glassStyleEnabled; }
			set { glassStyleEnabled = value; }
		}

		public void Save(Window window)
		{
			// 位置情報の保存。
			Location = new Point(window.Left, window.Top);
		}
		public void Restore(Window window)
		{
			// 位置情報の復元。
			if (Location != null)
			{
				window.Left = Location.Value.X;
				window.Top = Location.Value.Y;
				// The startup location must be Manual, or WPF would replace Left and Top with its
				// own placement when the window is shown.
				window.WindowStartupLocation = WindowStartupLocation.Manual;
			}
		}
	}
}
