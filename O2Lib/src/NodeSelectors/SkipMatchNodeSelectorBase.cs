/*
 * Turns skip-match table hits into node results whose priority pairs the match priority with the
 * target's parent, and orders the results by that pair.
 */
using System;
using System.Collections.Generic;
using FrozenLib;

namespace O2Lib.NodeSelectors
{
	public abstract class SkipMatchNodeSelectorBase : NodeSelectorBase<SkipMatchTable, ValuePair<O2MatchPriority, FinderResult>>
	{
		int usePriorityLimit = 64;

		protected SkipMatchNodeSelectorBase() { }

		public int UsePriorityLimit
		{
			get { return usePriorityLimit; }
			set
			{
				// Zero is accepted; negative values are rejected before they reach table searches.
				if (value < 0) { throw new ArgumentOutOfRangeException("value"); }
				usePriorityLimit = value;
			}
		}

		protected override IEnumerable<InternalResult> Search(SkipMatchTable table, NodeSelectorTarget target, string keyword)
		{
			INode[] nodes = target.Folder.Nodes;

			foreach (SkipMatchTable.Result item in table.Search(keyword, usePriorityLimit))
			{
				ValuePair<O2MatchPriority, FinderResult> priority =
					new ValuePair<O2MatchPriority, FinderResult>(item.Priority, target.Parent);

				// item.Index indexes the folder's Nodes, matching the order in which the
				// subclasses build the table.
				yield return new InternalResult(nodes[item.Index], priority);
			}
		}

		protected override Comparison<ValuePair<O2MatchPriority, FinderResult>> GetPriorityComparison()
		{
			IComparer<O2MatchPriority> comp = Comparer<O2MatchPriority>.Default;

			// Higher match priority comes first, since r is compared with l; ties go to the
			// shallower parent, then to the shorter full name.
			return (l, r) =>
			{
				int value = comp.Compare(r.First, l.First);
				if (value != 0) { return value; }

				return CompareFinderResult(l.Second, r.Second);
			};
		}

		static int CompareFinderResult(FinderResult l, FinderResult r)
		{
			IComparer<int> comp = Comparer<int>.Default;

			int value = comp.Compare(FinderResult.GetDepth(l), FinderResult.GetDepth(r));
			if (value != 0) { return value; }

			if (l == null) { return 0; }

			return comp.Compare(l.FullName.Length, r.FullName.Length);
		}
	}
}
