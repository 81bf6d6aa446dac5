/*
 * Passes on only the results of an inner finder that a predicate accepts, keeping the inner
 * finder's grouping into arrays. Both Create overloads end in the private constructor, and
 * ApplyImpl rebuilds the wrapper with the same predicate around whatever finder the applied
 * function returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib.Collections;

namespace O2Lib
{
	public class Filter : FinderBase
	{
		readonly IFinder finder;
		readonly Func<FinderResult, bool> pred;


		public static Filter Create(IFinder finder, Func<FinderResult, bool> pred)
		{
			return new Filter(finder, pred);
		}

		public static Filter Create(IFinder finder, Func<INode, bool> pred)
		{
			// Checked here because the lambda built below is never null, so the constructor's own
			// check could not catch a null node predicate.
			if (pred == null)
				throw new ArgumentNullException("pred");

			return new Filter(finder, r => pred(r.Node));
		}

		private Filter(IFinder finder, Func<FinderResult, bool> pred)
		{
			if (finder == null)
				throw new ArgumentNullException("finder");
			if (pred == null)
				throw new ArgumentNullException("pred");

			this.finder = finder;
			this.pred = pred;
		}

		#region IFinder メンバ

		protected override IEnumerable<FinderResult[]> FindImpl(INode target, DateTime time, string keyword)
		{
			// Each inner batch yields one filtered array, even when nothing passes, so the number
			// of batches stays the same.
			foreach (var items in this.finder.Find(target, time, keyword))
				yield return items.Where(this.pred).ToArray();
		}

		protected override IFinder ApplyImpl(Func<IFinder, IFinder> apply)
		{
			return ApplyAs(this.finder, apply, i => new Filter(i, this.pred));
		}
		#endregion
	}
}
