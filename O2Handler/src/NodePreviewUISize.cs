/*
 * Holds preview sizes for the active and inactive states, shrinks them to fit an original size,
 * and blends between them by focus level.
 */
using System;
using System.Linq;
using System.Windows;

namespace O2Handler
{
	public class NodePreviewUISize
	{
		public Size Active = new Size(320, 240);
		public Size Inactive = new Size(100, 120);

		public NodePreviewUISize()
		{ }
		public NodePreviewUISize(Size activeSize, Size inactiveSize)
		{
			Active = activeSize;
			Inactive = inactiveSize;
		}

		public NodePreviewUISize Adjust(Size original)
		{
			Size active = AdjustSize(original, Active);
			Size inactive = AdjustSize(original, Inactive);

			return new NodePreviewUISize(active, inactive);
		}
		/// <summary>
		/// Linear blend: level 0 gives Inactive and 1 gives Active; 0.5 with the default sizes
		/// gives 210 by 180.
		/// </summary>
		public Size GetSize(double focusedLevel)
		{
			return new Size {
				Width = Inactive.Width + (Active.Width - Inactive.Width) * focusedLevel,
				Height = Inactive.Height + (Active.Height - Inactive.Height) * focusedLevel,
			};
		}

		/// <summary>
		/// Scales uniformly to fit inside limit and never enlarges: 640x480 into 320x240 uses scale
		/// 0.5 and gives 320x240, while 100x50 stays 100x50.
		/// </summary>
		static Size AdjustSize(Size original, Size limit)
		{
			double scale = 1;
			scale = Math.Min(scale, limit.Width / original.Width);
			scale = Math.Min(scale, limit.Height / original.Height);

			return new Size(original.Width * scale, original.Height * scale);
		}
	}
}
