/*
 * Finds nodes whose normalised name equals the normalised keyword exactly. Search yields one array
 * per target, possibly empty, and nothing at all for a keyword that normalises to empty. GetFinder
 * wraps the single shared instance in a DeepFinder with both priority counts set to zero.
 */
using System.Collections.Generic;
using System.Linq;
using O2Lib;

namespace O2Lib.NodeSelectors
{
	public sealed class FullMatchNodeSelector : INodeSelector
	{
		static INodeSelector selector = new FullMatchNodeSelector();

		private FullMatchNodeSelector()
		{
		}


		public IEnumerable<FinderResult[]> Search(IEnumerable<NodeSelectorTarget> targets, string keyword)
		{
			keyword = KeywordUtility.NormalizeKeyword(keyword);

			// Without this check, an empty keyword would match every node whose name normalises to
			// empty.
			if (keyword.Length > 0)
			{
				foreach (var target in targets)
				{
					var list = new List<FinderResult>();

					var nodes = target.Folder.Nodes;
					foreach (var node in nodes)
					{
						var nodeName = KeywordUtility.NormalizeKeyword(node.Name);
						if (nodeName == keyword)
							list.Add(new FinderResult(target.Parent, node));
					}

					yield return list.ToArray();
				}
			}
		}

		public static IFinder GetFinder(NodeResolver resolver)
		{
			var config = new DeepFinderConfig();
			config.UsePriorityFolderCount = 0;
			config.UsePriorityNodeCount = 0;
			config.ContinueAtFoundOnCurrent = true;

			return new DeepFinder(resolver, selector) { Config = config };
		}

		public static INodeSelector GetInstance()
		{
			return selector;
		}
	}
}
