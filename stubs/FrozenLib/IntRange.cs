// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;

namespace FrozenLib
{
	/// <summary>
	/// A run of positions from Index, Length long; End is one past the last position.
	/// </summary>
	[Serializable]
	public struct IntRange : IEquatable<IntRange>
	{
		public int Index;
		public int Length;

		public IntRange(int index, int length)
		{
			Index = index;
			Length = length;
		}

		public static IntRange FromBeginEnd(int begin, int end)
		{
			return new IntRange(begin, end - begin);
		}

		public int End
		{
			get { return Index + Length; }
		}

		/// <summary>
		/// True when position lies in [Index, End).
		/// </summary>
		public bool Contains(int position)
		{
			return Index <= position && position < End;
		}

		/// <summary>
		/// True when the range lies within a sequence of count items.
		/// </summary>
		public bool IsValid(int count)
		{
			return Index >= 0 && Length >= 0 && End <= count;
		}

		public bool Equals(IntRange other)
		{
			return Index == other.Index && Length == other.Length;
		}

		public override bool Equals(object obj)
		{
			return obj is IntRange && Equals((IntRange)obj);
		}

		public override int GetHashCode()
		{
			return Index ^ (Length << 16 | (int)((uint)Length >> 16));
		}

		public static bool operator ==(IntRange l, IntRange r)
		{
			return l.Equals(r);
		}

		public static bool operator !=(IntRange l, IntRange r)
		{
			return !l.Equals(r);
		}

		public override string ToString()
		{
			return "[" + Index + ", " + End + ")";
		}
	}
}
