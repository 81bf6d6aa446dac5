/*
 * Wraps another selector, collects all of its result groups into one list, sorts it with the given
 * comparison and yields it as a single group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace O2Lib.NodeSelectors {
	/// <summary>
	/// サーチ結果のソート器。
	/// </summary>
	public class SortNodeSelector : INodeSelector {
		private readonly INodeSelector selector;
		private readonly Comparison<FinderResult> comparison;

		/// <summary>
		/// <see cref="SortNodeSelector"/> の新しいインスタンスを初期化します。
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// <pre><paramref name="selector"/> 又は <paramref name="comparison"/> が null。</pre>
		/// </exception>
		public SortNodeSelector(INodeSelector selector, Comparison<FinderResult> comparison) {
			if (selector == null) { throw new ArgumentNullException("selector"); }
			if (comparison == null) { throw new ArgumentNullException("comparison"); }

			this.selector = selector;
			this.comparison = comparison;
		}

		/// <summary>
		/// 探索。
		/// </summary>
		public IEnumerable<FinderResult[]> Search(IEnumerable<NodeSelectorTarget> targets, string keyword) {
			var list = new List<FinderResult>();
			// The inner search is run to the end before anything is yielded, and an empty inner
			// search still yields one empty array.
			foreach (var i in selector.Search(targets, keyword)) {
				list.AddRange(i);
			}
			// List.Sort is not stable, so results that compare as equal may change their relative
			// order.
			list.Sort(comparison);
			yield return list.ToArray();
		}
	}
}
