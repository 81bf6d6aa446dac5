// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Windows.Media;

namespace FrozenLib.Wpf
{
	/// <summary>
	/// Colour arithmetic. Static methods only, so the class holds no WPF-typed state.
	/// </summary>
	public static class ColorUtility
	{
		/// <summary>
		/// Mixes two colours channel by channel in the ratio weightA : weightB; for example
		/// weights 1 and 3 give a colour a quarter of the way from b to a.
		/// </summary>
		public static Color Blend(Color a, double weightA, Color b, double weightB)
		{
			double total = weightA + weightB;
			if (total <= 0)
				throw new ArgumentOutOfRangeException("weightB");
			Func<byte, byte, byte> mix = (x, y) => (byte)Math.Round((x * weightA + y * weightB) / total);
			return Color.FromArgb(mix(a.A, b.A), mix(a.R, b.R), mix(a.G, b.G), mix(a.B, b.B));
		}
	}
}
