/*
 * Holds the layout, caching and timing settings for the node preview strip and builds its
 * background brush.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using FrozenLib;
using FrozenLib.Model.UIModel;
using FrozenLib.Wpf;
using O2Lib;

namespace O2Handler.Wpf.PreviewUIs
{
	public class NodePreviewControlConfig
	{
		public NodePreviewUISize UIArgs = new NodePreviewUISize();

		public Size ActiveSize { get { return UIArgs.Active; } }
		public Size InactiveSize { get { return UIArgs.Inactive; } }

		public int ShowCount = 3;
		public int PrefetchCount = 2;
		public int CacheCount = 2;

		public double ShowWidth = 300;
		public double FadeWidth = 250;
		public double MarginWidth = 3;
		public double ActiveSpacing
		{
			// For example, inactive width 100 with active width 300 gives max(100, 200) = 200. An
			// active width of 150 gives max(100, 50) = 100.
			get { return Math.Max(InactiveSize.Width, ActiveSize.Width - InactiveSize.Width); }
		}

		public Color BackgroundColor = Color.FromArgb(128, 64, 64, 64);
		public TimeSpan LayoutDelay = TimeSpan.FromMilliseconds(100);

		public Brush CreateBackgroundBrush()
		{
			var brush = new LinearGradientBrush();
			// With the defaults and an active width of 200, the total is 200 + 600 + 500 = 1300.
			// The stops fall at 0, 250/1300 ≈ 0.19, 1050/1300 ≈ 0.81 and 1, so the colour fades in
			// from transparent at both edges.
			double totalWidth = ActiveSize.Width + ShowWidth * 2 + FadeWidth * 2, offset = 0;

			brush.GradientStops.Add(new GradientStop(Colors.Transparent, offset / totalWidth));
			offset += FadeWidth;
			brush.GradientStops.Add(new GradientStop(this.BackgroundColor, offset / totalWidth));
			offset += ActiveSize.Width + ShowWidth * 2;
			brush.GradientStops.Add(new GradientStop(this.BackgroundColor, offset / totalWidth));
			offset += FadeWidth;
			brush.GradientStops.Add(new GradientStop(Colors.Transparent, offset / totalWidth));
			return brush;
		}
	}
}
