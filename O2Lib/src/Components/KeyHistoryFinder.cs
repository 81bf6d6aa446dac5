/*
 * Answers a finder query from the target's stored key history: FindImpl has the history search for
 * entries matching the keyword, and ToFinderResult maps each stored entry to live nodes through
 * the resolver, so the results reflect the node tree as it is now.
 */
using System;
using System.Collections.Generic;
using FrozenLib.IO;
using FrozenLib;

namespace O2Lib.Components
{
    public sealed class KeyHistoryFinder : FinderBase
    {
        public KeyHistoryFinder(NodeResolver resolver, KeyHistories histories)
        {
            if (histories == null) throw new ArgumentNullException("histories");

            this.resolver = resolver;
            this.histories = histories;
        }

        private readonly NodeResolver resolver;
        private readonly KeyHistories histories;

        protected override IEnumerable<FinderResult[]> FindImpl(INode target, DateTime time, string keyword)
        {
            // The false argument presumably avoids creating a history; with none, nothing is
            // yielded.
            var history = histories.GetHistory(target, false);
            if (history != null)
            {
                var xmls = history.Search(target, keyword);

                var results = new FinderResult[xmls.Length];
                for (int i = 0; i < xmls.Length; i++)
                {
                    results[i] = ToFinderResult(history, keyword, xmls[i]);
                }

                // When the search finds no entries, this still yields one batch, which is empty.
                yield return results;
            }
        }

        private FinderResult ToFinderResult(KeyHistory history, string keyword, FinderResultXml xml)
        {
            // An entry with zero nodes skips the loop and reaches FinderResult.Create with an
            // empty array.
            var nodes = new INode[xml.Nodes.Length];
            for (int i = 0; i < nodes.Length; i++)
            {
                // Each stored id is looked up again, so nodes deleted since recording show up
                // here.
                nodes[i] = resolver.GetNodeById(xml.Nodes[i].ToNodeId());
                // If any node of the entry is gone or no longer exists, the whole entry becomes
                // one MissingHistoryNode.
                if (nodes[i] == null || !NodeProperties.IsExists.GetValue(nodes[i]))
                {
                    return new FinderResult(null, new MissingHistoryNode(history, keyword, xml));
                }
            }
            return FinderResult.Create(nodes);
        }
    }
}
