// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;

namespace FrozenLib.Collections
{
	public static class ListAlgorithm
	{
		/// <summary>
		/// The items of all lists, one list after another.
		/// </summary>
		public static IEnumerable<T> Combine<T>(params IList<T>[] lists)
		{
			if (lists == null) throw new ArgumentNullException("lists");
			foreach (var list in lists)
			{
				foreach (var item in list)
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// Splits list into runs of neighbouring items that equals reports equal to the first item
		/// of the run; equal items that are not neighbours land in separate groups.
		/// </summary>
		public static IEnumerable<T[]> GroupBy<T>(IList<T> list, Func<T, T, bool> equals)
		{
			if (list == null) throw new ArgumentNullException("list");
			if (equals == null) throw new ArgumentNullException("equals");
			var group = new List<T>();
			foreach (var item in list)
			{
				if (group.Count != 0 && !equals(group[0], item))
				{
					yield return group.ToArray();
					group.Clear();
				}
				group.Add(item);
			}
			if (group.Count != 0) yield return group.ToArray();
		}

		/// <summary>
		/// Removes every item that matches and returns how many were removed. Neighbouring matches
		/// are removed as one range where the list supports it.
		/// </summary>
		public static int RemovesAs<T>(IList<T> list, Func<T, bool> match)
		{
			if (list == null) throw new ArgumentNullException("list");
			if (match == null) throw new ArgumentNullException("match");
			int removed = 0;
			int i = list.Count - 1;
			while (i >= 0)
			{
				if (!match(list[i]))
				{
					i--;
					continue;
				}
				int end = i + 1;
				while (i > 0 && match(list[i - 1])) i--;
				RemoveRange(list, i, end - i);
				removed += end - i;
				i--;
			}
			return removed;
		}

		/// <summary>
		/// The items of list from index on.
		/// </summary>
		public static IEnumerable<T> Subset<T>(IList<T> list, int index)
		{
			if (list == null) throw new ArgumentNullException("list");
			if (index < 0 || list.Count < index) throw new ArgumentOutOfRangeException("index");
			for (int i = index; i < list.Count; i++)
			{
				yield return list[i];
			}
		}

		private static void RemoveRange<T>(IList<T> list, int index, int count)
		{
			var notifyList = list as NotifyList<T>;
			if (notifyList != null)
			{
				notifyList.RemoveRange(index, count);
				return;
			}
			var plainList = list as List<T>;
			if (plainList != null)
			{
				plainList.RemoveRange(index, count);
				return;
			}
			for (int i = index + count - 1; i >= index; i--)
			{
				list.RemoveAt(i);
			}
		}
	}
}
