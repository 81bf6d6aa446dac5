/*
 * Builds a small static node tree under the root and checks, through a DeepFinder with skip
 * matching, the order in which results come out when UsePriorityFolderCount is zero. The Folder
 * and Leaf helpers take child factories, so each child is built with its parent's id before the
 * folder is set.
 */
using System;
using System.Linq;
using O2Lib;
using O2Lib.Components;
using O2Lib.NodeSelectors;
using Xunit;

namespace O2.Tests
{
	public class O2LibASlipTests
	{
		[Fact]
		public void DeepFinderStopsPriorityRoundsAtUsePriorityFolderCount()
		{
			var root = TestApp.CreateRoot();
			var a2 = Folder(NodeId.Root.CreateSubId("T1Slip").CreateSubId("A"), "A2", Leaf("memo"));
			var a = Folder(NodeId.Root.CreateSubId("T1Slip"), "A", Leaf("xmemo"), parent => a2);
			var b = Folder(NodeId.Root.CreateSubId("T1Slip"), "B", Leaf("other"));
			var target = Folder(NodeId.Root, "T1Slip", parent => a, parent => b);
			// The test relies on search depth 3 on the target reaching memo inside A2, which sits
			// below A.
			target.SetProperty(NodeProperties.SearchDepth, 3);
			root.AddNamespace(target.Name, target);

			// No folder count is allowed, so the first round's folders A and B are searched together
			// and A2 only afterwards, even though its match ranks higher.
			var finder = new DeepFinder(root.Resolver, new SkipMatchNodeSelector());
			finder.Config = new DeepFinderConfig { UsePriorityFolderCount = 0 };
			var names = finder.Find(target, DateTime.MinValue, "memo").SelectMany(i => i)
				.Select(i => i.Node.Name).ToArray();
			Assert.Equal(new[] { "xmemo", "memo" }, names);
		}

		static StaticNode Folder(NodeId parent, string name, params Func<NodeId, INode>[] items)
		{
			var node = new StaticNode(parent, null, name);
			node.SetFolderLevel(FolderLevels.Normal);
			// Each factory is called with node.Id, so the children take this folder as their
			// parent; the id must already be set by the constructor.
			node.SetFolder(new NodeFolder(items.Select(i => i(node.Id)).ToArray()));
			return node;
		}

		static Func<NodeId, INode> Leaf(string name)
		{
			return parent => new StaticNode(parent, null, name);
		}
	}
}
