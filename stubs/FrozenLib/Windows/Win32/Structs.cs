// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace FrozenLib.Windows.Win32
{
	/// <summary>
	/// The Win32 RECT: edges in whole pixels.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Width
		{
			get { return Right - Left; }
		}

		public int Height
		{
			get { return Bottom - Top; }
		}

		/// <summary>
		/// The largest whole-pixel rectangle inside the given one.
		/// </summary>
		public static RECT FromInnerOf(Rect rect)
		{
			return new RECT(
				(int)Math.Ceiling(rect.Left), (int)Math.Ceiling(rect.Top),
				(int)Math.Floor(rect.Right), (int)Math.Floor(rect.Bottom));
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Int32Point
	{
		public int X;
		public int Y;

		public Int32Point(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Rounded to whole pixels.
		/// </summary>
		public Int32Point(Point point)
			: this((int)Math.Round(point.X), (int)Math.Round(point.Y))
		{
		}
	}

	/// <summary>
	/// The Win32 SIZE: width and height in whole pixels.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Int32Size
	{
		public int Width;
		public int Height;

		public Int32Size(int width, int height)
		{
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Rounded to whole pixels.
		/// </summary>
		public Int32Size(Size size)
			: this((int)Math.Round(size.Width), (int)Math.Round(size.Height))
		{
		}

		public Size ToSize()
		{
			return new Size(Width, Height);
		}
	}
}
