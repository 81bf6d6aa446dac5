/*
 * Sorts a wrapped finder's results with a caller-supplied comparison. Sorting needs every result,
 * so input batches are collected and one sorted batch is emitted at the end, with an empty batch
 * yielded for each input batch in the meantime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Lib
{
    public sealed class SortFinder : SortFinderBase, IFinder
    {
        private readonly Comparison<FinderResult> comp;

        /// <summary>
        /// Orders results by a node property. Results whose property is missing, or whose lookup
        /// throws, sort after those that have it, and two missing values compare equal. For l with
        /// a value and r without, the comparison returns -1, putting l first.
        /// </summary>
        public static IFinder CreateByProperty<T>(IFinder finder, NodeProperties.IDef<T> def,
            Comparison<T> comp)
        {
            return new SortFinder(finder, (l, r) =>
            {
                T lp = default(T);
                T rp = default(T);
                bool hasl = false;
                bool hasr = false;

                try { hasl = def.TryGetValue(l.Node, out lp); }
                catch { }
                try { hasr = def.TryGetValue(r.Node, out rp); }
                catch { }

                if (!hasl && !hasr)
                    return 0;
                if (!hasl)
                    return 1;
                if (!hasr)
                    return -1;

                return comp(lp, rp);
            });
        }

        public SortFinder(IFinder finder, Comparison<FinderResult> comp)
            : base(finder)
        {
            if (comp == null)
                throw new ArgumentNullException("comp");

            this.comp = comp;
        }

        protected override IEnumerable<FinderResult[]> FindImpl(
            INode target, DateTime time, string keyword)
        {
            List<FinderResult> items = new List<FinderResult>();

            foreach (var batch in finder.Find(target, time, keyword))
            {
                // Consumers receive an empty batch for each inner batch, so enumeration advances
                // in step with the inner finder before the final sorted batch.
                yield return EmptyArray<FinderResult>.Default;
                items.AddRange(batch);
            }

            items.Sort(comp);
            yield return items.ToArray();
        }

        protected override IFinder ApplyImpl(Func<IFinder, IFinder> apply)
        {
            return ApplyAs(this.finder, apply,
                i => new SortFinder(i, this.comp));
        }
    }
}
