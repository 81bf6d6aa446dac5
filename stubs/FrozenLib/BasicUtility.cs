// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;

namespace FrozenLib
{
	public static class BasicUtility
	{
		public static T Min<T>(T l, T r) where T : IComparable<T>
		{
			return l.CompareTo(r) <= 0 ? l : r;
		}

		public static T Max<T>(T l, T r) where T : IComparable<T>
		{
			return l.CompareTo(r) >= 0 ? l : r;
		}

		public static void Swap<T>(ref T l, ref T r)
		{
			var temp = l;
			l = r;
			r = temp;
		}

		/// <summary>
		/// Field-wise equality for an Equals override: true when obj is of the same type and every
		/// field (arrays item by item) is equal.
		/// </summary>
		public static bool EqualsImpl<T>(T self, object obj)
		{
			return ValueMembers.FieldsEqual(self, obj);
		}

		/// <summary>
		/// The hash code of a value, 0 for null.
		/// </summary>
		public static int ToHashCode<T>(T value)
		{
			return value == null ? 0 : EqualityComparer<T>.Default.GetHashCode(value);
		}
	}
}
