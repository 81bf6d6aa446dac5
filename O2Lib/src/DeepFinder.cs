/*
 * Searches a node tree for a keyword, level by level, starting from one node's folder at a given
 * time. FindImpl first tries a direct child lookup by name, then walks folders breadth-first.
 * Cycle gathers folders into a batch for the selector, and GetSubTarget decides whether a child
 * folder is expanded and how deep. Nodes with a custom finder are queued in CustomFinders, and
 * those finders run after the first level is searched. Results stream out as arrays, with empty
 * arrays yielded between steps so the caller regains control during a long walk.
 */
using System;
using System.Collections.Generic;
using FrozenLib;
using O2Lib.NodeSelectors;

namespace O2Lib
{
    public class DeepFinder : FinderBase
    {
        readonly NodeResolver resolver;

        readonly INodeSelector selector;
        /// <summary>
        /// Used instead of selector when the keyword is empty; the constructor falls back to
        /// AllNodeSelector when none is given.
        /// </summary>
        readonly INodeSelector selectorForEmptyKeyword;

        /// <summary>
        /// Shared zero-length result, yielded as a progress step and returned when a lookup finds
        /// nothing.
        /// </summary>
        static readonly FinderResult[] Empty = FrozenLib.Collections.EmptyArray<FinderResult>.Default;

        public DeepFinder(NodeResolver resolver, INodeSelector selector)
            : this(resolver, selector, null)
        {
        }

        /// <summary>
        /// Replaceable through Config, whose setter rejects null.
        /// </summary>
        DeepFinderConfig config = new DeepFinderConfig();

        public DeepFinder(NodeResolver resolver, INodeSelector selector, INodeSelector selectorForEmptyKeyword)
        {
            if (resolver == null) throw new ArgumentNullException("resolver");
            if (selector == null) throw new ArgumentNullException("selector");

            if (selectorForEmptyKeyword == null)
            {
                selectorForEmptyKeyword = AllNodeSelector.GetInstance();
            }

            this.resolver = resolver;
            this.selector = selector;
            this.selectorForEmptyKeyword = selectorForEmptyKeyword;
        }

        public DeepFinderConfig Config
        {
            get
            {
                return this.config;
            }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                this.config = value;
            }
        }

        /// <summary>
        /// The copy shares the resolver and selectors but gets config.DeepClone() rather than the
        /// same config object.
        /// </summary>
        public DeepFinder Clone()
        {
            return new DeepFinder(this.resolver, this.selector, this.selectorForEmptyKeyword)
            {
                Config = this.config.DeepClone(),
            };
        }

        /// <summary>
        /// Works in phases: the target's own level with custom finders, then priority rounds that
        /// batch whole levels, then one folder at a time for whatever is left. A target with no
        /// folder at the given time, or with a SearchDepth of zero or less, yields nothing.
        /// </summary>
        protected override IEnumerable<FinderResult[]> FindImpl(INode target, DateTime time, string keyword)
        {
            if (target == null) throw new ArgumentNullException("target");

            var targetFolder = target.GetFolder(time);
            if (targetFolder == null) yield break;

            var searchDepth = NodeProperties.SearchDepth.GetValue(target);
            if (searchDepth <= 0) yield break;

            var customs = new CustomFinders();
            var targetsCurrent = new Queue<TargetFolder>();
            var targetsNext = new Queue<TargetFolder>();
            var targetsSearch = new List<NodeSelectorTarget>();


            // A target with its own custom finder skips the direct name lookup; otherwise a child
            // whose name matches the keyword is yielded first.
            if (!customs.TryAdd(this.resolver, target))
            {
                yield return this.FindByName(target, keyword, time);
            }

            // An empty keyword does not walk the tree. A custom finder answers alone; otherwise,
            // for a target marked IsEnumItems, the empty-keyword selector lists the target's
            // folder; otherwise nothing more is found.
            if (keyword == string.Empty)
            {
                if (customs.IsExists)
                {
                    foreach (var items in customs.Find(time, keyword)) yield return items;
                    yield break;
                }
                if (NodeProperties.IsEnumItems.GetValue(target))
                {
                    targetsSearch.Add(new NodeSelectorTarget(null, targetFolder));
                    foreach (var items in this.selectorForEmptyKeyword.Search(targetsSearch, keyword)) yield return items;
                }
                yield break;
            }

            // First level: Cycle processes the target folder and every child folder of level
            // Current, collecting custom finders along the way; Light and Normal children wait in
            // targetsNext.
            targetsCurrent.Enqueue(new TargetFolder(new NodeSelectorTarget(null, targetFolder), searchDepth));
            var count = 0;
            foreach (var _ in this.Cycle(time, targetsCurrent, targetsNext, targetsSearch, customs)) yield return Empty;
            // After the swap, targetsCurrent holds the deferred children and targetsNext is the
            // queue Cycle just drained, reused for the following level.
            BasicUtility.Swap(ref targetsCurrent, ref targetsNext);

            foreach (var items in this.selector.Search(targetsSearch, keyword))
            {
                count += items.Length;
                yield return items;
            }
            // Cleared so the next batch holds only folders gathered after this search.
            targetsSearch.Clear();


            foreach (var items in customs.Find(time, keyword))
            {
                count += items.Length;
                yield return items;
            }

            // Matches on the first level end the search unless ContinueAtFoundOnCurrent is set;
            // count includes both selector and custom-finder results.
            if (count != 0 && !this.config.ContinueAtFoundOnCurrent) yield break;

            
            // Priority rounds: keep expanding whole levels while the visited node count and the
            // batched folder count stay within UsePriorityFolderCount. Everything gathered is then
            // searched in one batch.
            count = 0;
            while (targetsCurrent.Count != 0 && count <= this.config.UsePriorityNodeCount && targetsSearch.Count <= this.config.UsePriorityFolderCount)
            {
                // count sums the node counts of visited folders and is checked only between whole
                // rounds, so a round can overshoot: with a limit of 100 and 80 counted, another
                // round runs, and if it reaches 150 the loop stops.
                foreach (var nodeCount in this.Cycle(time, targetsCurrent, targetsNext, targetsSearch, null))
                {
                    count += nodeCount;
                    yield return Empty;
                }
                // Rounds pass null for custom finders, so only nodes met on the first level
                // contribute custom finders.
                BasicUtility.Swap(ref targetsCurrent, ref targetsNext);
            }

            foreach (var items in this.selector.Search(targetsSearch, keyword)) yield return items;
            targetsSearch.Clear();


            // Remaining folders are searched one at a time, each in its own selector call, and
            // children are appended to the same queue, so the walk goes on breadth-first until
            // depth runs out.
            while (targetsCurrent.Count != 0)
            {
                var current = targetsCurrent.Dequeue();
                targetsSearch.Add(current.Target);
                foreach (var items in this.selector.Search(targetsSearch, keyword)) yield return items;
                targetsSearch.Clear();

                if (current.SearchDepth > 1)
                {
                    foreach (var node in current.Target.Folder.Nodes)
                    {
                        TargetFolder subTarget;
                        var level = this.GetSubTarget(current, node, time, out subTarget);
                        if (level <= FolderLevels.Normal) targetsCurrent.Enqueue(subTarget);
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from the lookup is swallowed and treated as not found.
        /// </summary>
        FinderResult[] FindByName(INode node, string name, DateTime time)
        {
            try
            {
                node = node.GetSubNodeByName(name, time);
                if (node != null) return new[] { new FinderResult(null, node) };
            }
            catch
            {
            }

            return Empty;
        }

        /// <summary>
        /// Returns the child's FolderLevel with target filled in, or None with a default target
        /// when the child is above Normal, has no depth left or has no folder. Depth is the
        /// parent's minus one, capped by the child's own SearchDepth. A parent at 3 and a child
        /// property of 5 give 2. A child property of 1 gives 1, so that folder is searched but not
        /// expanded.
        /// </summary>
        FolderLevels GetSubTarget(TargetFolder parent, INode node, DateTime time, out TargetFolder target)
        {
            target = new TargetFolder();

            var targetFolderLevel = node.FolderLevel;
            if (targetFolderLevel > FolderLevels.Normal) return FolderLevels.None;

            var searchDepth = parent.SearchDepth - 1;
            searchDepth = Math.Min(searchDepth, NodeProperties.SearchDepth.GetValue(node));
            if (searchDepth <= 0) return FolderLevels.None;

            var targetFolder = this.resolver.GetFolder(node, time);
            if (targetFolder == null) return FolderLevels.None;

            // Links the match to the parent's FinderResult so it can be traced up to the first
            // level, whose parent is null.
            target = new TargetFolder(
                new NodeSelectorTarget(new FinderResult(parent.Target.Parent, node), targetFolder),
                searchDepth);
            return targetFolderLevel;
        }

        /// <summary>
        /// Pairs a folder to search with its remaining depth; a depth above 1 means its children
        /// may be expanded.
        /// </summary>
        struct TargetFolder
        {
            public readonly NodeSelectorTarget Target;
            public readonly int SearchDepth;

            public TargetFolder(NodeSelectorTarget target, int searchDepth)
            {
                this.Target = target;
                this.SearchDepth = searchDepth;
            }
        }

        /// <summary>
        /// Custom finders are kept in the order they are found and consumed by Find, so each one
        /// runs once.
        /// </summary>
        class CustomFinders
        {
            readonly Queue<IFinder> finders = new Queue<IFinder>();

            /// <summary>
            /// An exception while resolving a custom finder is swallowed and counts as having none.
            /// </summary>
            public bool TryAdd(NodeResolver resolver, INode node)
            {
                try
                {
                    var finder = NodeProperties.CustomFinder.Resolve(resolver, node);
                    if (finder != null)
                    {
                        finders.Enqueue(finder);
                        return true;
                    }
                }
                catch
                {
                }

                return false;
            }

            public bool IsExists { get { return this.finders.Count != 0; } }

            /// <summary>
            /// Each finder is dequeued before it runs and is called with a null target, so a full
            /// enumeration leaves the queue empty.
            /// </summary>
            public IEnumerable<FinderResult[]> Find(DateTime time, string keyword)
            {
                while (this.finders.Count != 0)
                {
                    foreach (var items in this.finders.Dequeue().Find(null, time, keyword))
                    {
                        yield return items;
                    }
                }
            }
        }

        /// <summary>
        /// Drains targetsCurrent, adding each folder to targetsSearch and yielding its node count
        /// before expanding it. Children of level Current go back into targetsCurrent and are
        /// handled in this same call; Light and Normal children go to targetsNext; all others are
        /// dropped. When custom is non-null, each child whose FolderLevel is None is checked for a
        /// custom finder.
        /// </summary>
        IEnumerable<int> Cycle(DateTime time, Queue<TargetFolder> targetsCurrent, Queue<TargetFolder> targetsNext, List<NodeSelectorTarget> targetsSearch, CustomFinders custom)
        {
            TargetFolder targetValue;
            INode[] nodes;
            while(targetsCurrent.Count != 0)
            {
                targetValue = targetsCurrent.Dequeue();
                nodes = targetValue.Target.Folder.Nodes;
                targetsSearch.Add(targetValue.Target);
                yield return nodes.Length;

                if (targetValue.SearchDepth > 1)
                {
                    foreach (var node in nodes)
                    {
                        TargetFolder target;
                        switch (this.GetSubTarget(targetValue, node, time, out target))
                        {
                            case FolderLevels.Current:
                                targetsCurrent.Enqueue(target);
                                break;
                            case FolderLevels.Light:
                            case FolderLevels.Normal:
                                targetsNext.Enqueue(target);
                                break;
                        }

                        if (node.FolderLevel == FolderLevels.None && custom != null)
                        {
                            custom.TryAdd(this.resolver, node);
                        }
                    }
                }
            }
        }
    }
}
