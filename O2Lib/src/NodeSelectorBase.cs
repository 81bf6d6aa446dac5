/*
 * Runs a keyword search over folder targets. For each target it fetches a name table cached on the
 * folder with this selector, asks the subclass for matches with priorities, and records each match
 * with its parent and its arrival index. An empty array is yielded after each target, then one
 * array holding all results, sorted by priority only when the subclass supplies a comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FrozenLib.Collections;

namespace O2Lib
{
	public abstract class NodeSelectorBase<TNameTable, TPriority> : INodeSelector
	{
		protected abstract TNameTable CreateNameTable(INodeFolder folder); // ThreadSafe

		protected abstract IEnumerable<InternalResult> Search(TNameTable table, NodeSelectorTarget target, string keyword); // ThreadSafe

		/// <summary>
		/// Returning null leaves the results in the order they were found.
		/// </summary>
		protected virtual Comparison<TPriority> GetPriorityComparison() { return null; }

		public IEnumerable<FinderResult[]> Search(IEnumerable<NodeSelectorTarget> targets, string keyword)
		{
			if (targets == null) { throw new ArgumentNullException("targets"); }
			if (keyword == null) { throw new ArgumentNullException("keyword"); }

			List<Result> results = new List<Result>();

			foreach (NodeSelectorTarget target in targets.IgnoreErrors())
			{
				TNameTable table = target.Folder.GetCache(this, CreateNameTable);

				foreach (InternalResult item in Search(table, target, keyword).IgnoreErrors())
				{
					results.Add(new Result(target.Parent, item, results.Count));
				}

				yield return EmptyArray<FinderResult>.Default;
			}

			Comparison<Result> comp = Result.GetComparison(GetPriorityComparison());
			if (comp != null) { results.Sort(comp); }

			yield return Result.ToFinderResults(results);
		}

		protected struct InternalResult
		{
			public readonly INode Result;
			public readonly TPriority Priority;

			public InternalResult(INode result, TPriority priority)
			{
				Result = result;
				Priority = priority;
			}
		}

		struct Result
		{
			readonly FinderResult result;
			readonly TPriority priority;
			readonly int index;

			public Result(FinderResult parent, InternalResult result, int index)
			{
				this.result = new FinderResult(parent, result.Result);
				priority = result.Priority;
				this.index = index;
			}

			/// <summary>
			/// List.Sort is not stable, so equal priorities fall back to the arrival index to keep
			/// the order in which matches were found.
			/// </summary>
			public static Comparison<Result> GetComparison(Comparison<TPriority> comp)
			{
				if (comp == null) { return null; }

				return (l, r) =>
				{
					int result = comp(l.priority, r.priority);
					if (result != 0) { return result; }

					return Comparer<int>.Default.Compare(l.index, r.index);
				};
			}

			public static FinderResult[] ToFinderResults(IList<Result> list)
			{
				FinderResult[] rows = new FinderResult[list.Count];

				for (int i = 0; i < rows.Length; i++)
				{
					rows[i] = list[i].result;
				}

				return rows;
			}
		}
	}
}
