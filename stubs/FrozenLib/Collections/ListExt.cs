// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;

namespace FrozenLib.Collections
{
	public static class ListExt
	{
		/// <summary>
		/// A read-only notifying view of list with selector applied to each item as it is read.
		/// </summary>
		public static INotifyList<TResult> NotifySelect<T, TResult>(this INotifyList<T> list, Func<T, TResult> selector)
		{
			return new NotifySelectList<T, TResult>(list, selector);
		}

		/// <summary>
		/// A sequence of the one item.
		/// </summary>
		public static IEnumerable<T> Unit<T>(this T item)
		{
			yield return item;
		}

		/// <summary>
		/// Enumerates until the source throws; the error is logged and ends the sequence.
		/// </summary>
		public static IEnumerable<T> IgnoreErrors<T>(this IEnumerable<T> source)
		{
			if (source == null) throw new ArgumentNullException("source");
			IEnumerator<T> e;
			try
			{
				e = source.GetEnumerator();
			}
			catch (Exception ex)
			{
				Logger.Warning(ex);
				yield break;
			}
			using (e)
			{
				for (; ; )
				{
					T current;
					try
					{
						if (!e.MoveNext()) yield break;
						current = e.Current;
					}
					catch (Exception ex)
					{
						Logger.Warning(ex);
						yield break;
					}
					yield return current;
				}
			}
		}

		/// <summary>
		/// Selects each item; items for which selector throws are left out.
		/// </summary>
		public static IEnumerable<TResult> IgnoreErrorsSelect<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (selector == null) throw new ArgumentNullException("selector");
			foreach (var item in source)
			{
				TResult result;
				try
				{
					result = selector(item);
				}
				catch (Exception)
				{
					continue;
				}
				yield return result;
			}
		}

		/// <summary>
		/// True when both are null, or have the same length and equal items in order.
		/// </summary>
		public static bool ListEquals<T>(this IList<T> l, IList<T> r)
		{
			if (ReferenceEquals(l, r)) return true;
			if (l == null || r == null || l.Count != r.Count) return false;
			var comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < l.Count; i++)
			{
				if (!comparer.Equals(l[i], r[i])) return false;
			}
			return true;
		}

		/// <summary>
		/// A hash code from the items in order; 0 for null. Lists equal by ListEquals hash alike.
		/// </summary>
		public static int GetHashCodeFromList<T>(this IList<T> list)
		{
			if (list == null) return 0;
			var comparer = EqualityComparer<T>.Default;
			int hash = list.Count;
			foreach (var item in list)
			{
				hash = hash * 31 + (item == null ? 0 : comparer.GetHashCode(item));
			}
			return hash;
		}

		/// <summary>
		/// Compares item by item; when one list is a prefix of the other the shorter comes first.
		/// </summary>
		public static int ListCompare<T>(this IList<T> l, IList<T> r) where T : IComparable<T>
		{
			var count = Math.Min(l.Count, r.Count);
			for (int i = 0; i < count; i++)
			{
				var c = l[i].CompareTo(r[i]);
				if (c != 0) return c;
			}
			return l.Count.CompareTo(r.Count);
		}

		/// <summary>
		/// Pairs the items of two sequences by position, up to the end of the shorter one.
		/// </summary>
		public static IEnumerable<ItemPair<T1, T2>> MakeTuple<T1, T2>(this IEnumerable<T1> first, IEnumerable<T2> second)
		{
			if (first == null) throw new ArgumentNullException("first");
			if (second == null) throw new ArgumentNullException("second");
			using (var e1 = first.GetEnumerator())
			using (var e2 = second.GetEnumerator())
			{
				while (e1.MoveNext() && e2.MoveNext())
				{
					yield return new ItemPair<T1, T2>(e1.Current, e2.Current);
				}
			}
		}
	}

	public static class ListExt<T>
	{
		/// <summary>
		/// A read-only notifying view of a list of a derived item type.
		/// </summary>
		public static INotifyList<T> NotifyFrom<TSource>(INotifyList<TSource> source) where TSource : T
		{
			return new NotifySelectList<TSource, T>(source, item => item);
		}
	}

	/// <summary>
	/// Two items taken at the same position of two sequences.
	/// </summary>
	public struct ItemPair<T1, T2>
	{
		public readonly T1 V1;
		public readonly T2 V2;

		public ItemPair(T1 v1, T2 v2)
		{
			V1 = v1;
			V2 = v2;
		}
	}
}
