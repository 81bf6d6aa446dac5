// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;

namespace FrozenLib.Collections
{
	/// <summary>
	/// Finds a keyword in a target as an in-order match with skips: every keyword item is matched
	/// to a target item, in order, and any target items may lie between them. FindFirst gives the
	/// leftmost match; FindNext walks every other match in lexicographic order of the matched
	/// indices. Result holds the target index of each keyword item.
	/// </summary>
	public class SkipMatcher<T>
	{
		readonly T[] keyword;
		readonly int[] indices;
		readonly IEqualityComparer<T> comparer = EqualityComparer<T>.Default;
		IList<T> target;
		int firstHitLength;
		bool found;

		public SkipMatcher(T[] keyword)
		{
			if (keyword == null) throw new ArgumentNullException("keyword");
			this.keyword = (T[])keyword.Clone();
			this.indices = new int[keyword.Length];
		}

		/// <summary>
		/// Target indices of the keyword items in the current match; valid while the last
		/// FindFirst or FindNext returned true.
		/// </summary>
		public IList<int> Result
		{
			get { return Array.AsReadOnly(this.indices); }
		}

		public bool FindFirst(IList<T> target)
		{
			return this.FindFirst(target, int.MaxValue);
		}

		/// <summary>
		/// The first keyword item must hit one of the first firstHitLength target items.
		/// </summary>
		public bool FindFirst(IList<T> target, int firstHitLength)
		{
			if (target == null) throw new ArgumentNullException("target");
			this.target = target;
			this.firstHitLength = firstHitLength;
			this.found = this.Fill(0);
			return this.found;
		}

		public bool FindNext()
		{
			if (!this.found) return false;
			for (var k = this.keyword.Length - 1; k >= 0; k--)
			{
				var p = this.IndexOf(k, this.indices[k] + 1);
				if (p < 0) continue;
				this.indices[k] = p;
				// If the rest cannot follow this position, it cannot follow a later one either.
				if (this.Fill(k + 1)) return true;
			}
			this.found = false;
			return false;
		}

		/// <summary>
		/// Places keyword items from k on at their earliest positions after the previous one.
		/// </summary>
		bool Fill(int k)
		{
			for (var i = k; i < this.keyword.Length; i++)
			{
				var p = this.IndexOf(i, i == 0 ? 0 : this.indices[i - 1] + 1);
				if (p < 0) return false;
				this.indices[i] = p;
			}
			return true;
		}

		int IndexOf(int keywordIndex, int start)
		{
			var end = this.target.Count;
			if (keywordIndex == 0) end = Math.Min(end, this.firstHitLength);
			var item = this.keyword[keywordIndex];
			for (var i = start; i < end; i++)
			{
				if (this.comparer.Equals(this.target[i], item)) return i;
			}
			return -1;
		}
	}
}
