/*
 * Reorders a wrapped finder's result batches so that the first result matching a fixed node comes
 * first. Batches are buffered until a match appears. Everything buffered is then emitted as one
 * batch headed by the match, and later batches pass through unchanged. With no match, the buffer
 * is emitted once at the end in its original order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using O2Lib;
using FrozenLib.Collections;

namespace O2Lib.Components
{
    internal sealed class FixedFirstFinder : FinderBase
    {
        private readonly NodeId first;
        private readonly IFinder finder;

        public FixedFirstFinder(NodeId first, IFinder finder)
        {
            this.finder = finder;
            this.first = first;
        }

        protected override IEnumerable<FinderResult[]> FindImpl(
            INode target, DateTime time, string keyword)
        {
            // Holds the results seen so far. It is set to null once the match has been emitted,
            // which switches the loop to pass-through mode.
            List<FinderResult> items = new List<FinderResult>();
            foreach (var batch in this.finder.Find(target, time, keyword))
            {
                if (items == null)
                {
                    yield return batch;
                    continue;
                }

                bool found = false;
                foreach (var result in batch)
                {
                    if (found)
                    {
                        items.Add(result);
                        continue;
                    }

                    // A node matches when its generalized id (or its own id if it has none) or its
                    // normal link target equals first.
                    NodeId id = NodeProperties.GeneralizedNodeId.GetValue(result.Node);
                    if (id == null)
                        id = result.Node.Id;
                    NodeId link = NodeProperties.GetLinkTarget(result.Node, LinkLevels.Normal);

                    // Only the first match moves to the front. For batches [a,b] and [c,X,d] with
                    // X matching, nothing is yielded for the first batch and [X,a,b,c,d] is
                    // yielded for the second.
                    if (id == this.first || (link != null && link == this.first))
                    {
                        found = true;
                        items.Insert(0, result);
                    }
                    else items.Add(result);
                }

                if (!found)
                    continue;

                yield return items.ToArray();
                items = null;
            }

            if (items != null)
                yield return items.ToArray();
        }

        protected override IFinder ApplyImpl(Func<IFinder, IFinder> apply)
        {
            return ApplyAs(this.finder, apply,
                i => new FixedFirstFinder(this.first, i));
        }
    }
}
