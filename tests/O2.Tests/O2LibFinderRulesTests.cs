/*
 * Shares one fixture tree, T1Find, across tests: Cur at the Current level, Norm at Normal holding
 * Deep, and Heavy, each with a memo leaf, with search depth 2 on the target. One test drives a
 * DeepFinder over the tree. The other records finder results into RecentsNs through CmdRecorders
 * and checks ordering, links, change notices and an XML save and load.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FrozenLib.IO;
using O2Lib;
using O2Lib.Components;
using O2Lib.NodeSelectors;
using Xunit;

namespace O2.Tests
{
	public class O2LibFinderRulesTests
	{
		readonly RootNsLookup root;
		readonly NodeResolver resolver;
		readonly StaticNode target;

		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own root and tree.
		/// </summary>
		public O2LibFinderRulesTests()
		{
			root = TestApp.CreateRoot();
			resolver = root.Resolver;
			target = Folder(NodeId.Root, "T1Find", FolderLevels.Normal,
				Sub("Cur", FolderLevels.Current, Leaf("memoA")),
				Sub("Norm", FolderLevels.Normal, Leaf("memoB"), Sub("Deep", FolderLevels.Normal, Leaf("memoC"))),
				Sub("Heavy", FolderLevels.Heavy, Leaf("memoH")));
			// Depth 2 lets Norm's memoB be found but keeps Deep's memoC out, as the second
			// assertion of the first test shows.
			target.SetProperty(NodeProperties.SearchDepth, 2);
			root.AddNamespace(target.Name, target);
		}

		[Fact]
		public void DeepFinderFollowsFolderLevelsAndSearchDepth()
		{
			var finder = new DeepFinder(resolver, new SkipMatchNodeSelector());
			// A hit in the target or its Current folders ends the search by default.
			Assert.Equal(new[] { "Cur/memoA" }, Find(finder, "memo"));

			// Then Normal folders follow; Heavy ones are never entered, and depth 2 stops above Deep.
			finder.Config = new DeepFinderConfig { ContinueAtFoundOnCurrent = true };
			Assert.Equal(new[] { "Cur/memoA", "Norm/memoB" }, Find(finder, "memo"));
		}

		[Fact]
		public void RecentsListNewestFirstLinkToTargetsAndSurviveRecentsFile()
		{
			var recents = new RecentsNs(resolver, new RecentsXml());
			root.AddNamespace(recents);
			// Counts DescendantChanged raises; each of the two Record calls is expected to raise
			// it once.
			var changed = 0;
			recents.DescendantChanged += delegate { changed++; };
			ICmdRecorder recorder = new CmdRecorders(recents);
			recorder.Record(target, "b", new[] { Result("Norm", "memoB") });
			// Spaces the records apart in time, so the newest-first order asserted below rests on
			// distinct times.
			Thread.Sleep(20);
			recorder.Record(target, "a", new[] { Result("Cur", "memoA") });

			// The chain is cut above a folder that is not Normal, so memoA is listed alone.
			Assert.Equal(2, changed);
			Assert.Equal(new[] { "memoA", "Norm/memoB" }, Names(recents));
			var item = recents.GetFolder(DateTime.MinValue).Nodes[1];
			// The recent item is a link: resolving it at LinkLevels.Normal gives the original
			// memoB node, and looking the item up by its own id gives the same id back.
			Assert.Equal(target.Id["Norm"]["memoB"], resolver.ResolveLink(item, LinkLevels.Normal).Id);
			Assert.Equal(item.Id, resolver.GetNodeById(item.Id).Id);

			var dir = TestApp.CreateTempFolder();
			try
			{
				var path = LocalPath.Parse(Path.Combine(dir, "recents.xml"));
				IOUtility.SaveTo(recents.ToXml(), path);
				// A store loaded from the saved XML keeps both the order and the names.
				var loaded = new RecentsNs(resolver, IOUtility.LoadFrom<RecentsXml>(path));
				Assert.Equal(new[] { "memoA", "Norm/memoB" }, Names(loaded));
			}
			finally
			{
				Directory.Delete(dir, true);
			}

			// Using a command again moves it to the top.
			Thread.Sleep(20);
			recorder.Record(target, "b", new[] { Result("Norm", "memoB") });
			// memoB is recorded again under the same key and moves to the top; the list still has
			// two entries.
			Assert.Equal(new[] { "Norm/memoB", "memoA" }, Names(recents));
		}

		FinderResult Result(string folder, string name)
		{
			// Builds a two-level result, with the folder as the parent result and the leaf below
			// it; the recents names are built from this parent chain.
			var parent = new FinderResult(null, resolver.GetNodeById(target.Id[folder]));
			return new FinderResult(parent, resolver.GetNodeById(target.Id[folder][name]));
		}

		// The first result per node, as FinderClient lists them.
		string[] Find(IFinder finder, string keyword)
		{
			// Flattens the finder's batches, keeps the first result for each node id and reports
			// its FullName, so a node reached twice is listed once.
			return finder.Find(target, DateTime.MinValue, keyword).SelectMany(i => i)
				.GroupBy(i => i.Node.Id).Select(i => i.First().FullName).ToArray();
		}

		static string[] Names(INode folder)
		{
			return folder.GetFolder(DateTime.MinValue).Nodes.Select(i => i.Name).ToArray();
		}

		static StaticNode Folder(NodeId parent, string name, FolderLevels level, params Func<NodeId, INode>[] items)
		{
			var node = new StaticNode(parent, null, name);
			node.SetFolderLevel(level);
			node.SetFolder(new NodeFolder(items.Select(i => i(node.Id)).ToArray()));
			return node;
		}

		/// <summary>
		/// Returns a factory, so Folder runs only once the parent's id is known.
		/// </summary>
		static Func<NodeId, INode> Sub(string name, FolderLevels level, params Func<NodeId, INode>[] items)
		{
			return parent => Folder(parent, name, level, items);
		}

		static Func<NodeId, INode> Leaf(string name)
		{
			return parent => new StaticNode(parent, null, name);
		}
	}
}
