/*
 * Checks the ranking of the finder built from MainFinderConfig on four names: a name that begins
 * with the keyword comes first, and a katakana name is found by a romaji keyword.
 */
using System;
using System.Linq;
using O2Handler.Configs;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class O2LibMatchTests
	{
		[Fact]
		public void MainFinderRanksPrefixAboveSkipMatchAndFindsKatakanaByRomaji()
		{
			var resolver = TestApp.CreateRoot().Resolver;
			// The target gets its id directly, with no parent and no name; only its Id is used, as
			// the parent of the four children.
			var target = new StaticNode(null, NodeId.Create("T1Match"), null);
			target.SetFolder(new NodeFolder(new[] { "Canote", "NoTablesExe", "Notepad", "メモチョウ" }
				.Select(i => (INode)new StaticNode(target.Id, null, i)).ToArray()));
			// YomiMatchModes.None: skip matching plus reading matching of kana names.
			var finder = new MainFinderConfig { YomiMatchMode = YomiMatchModes.None }.CreateFinder(resolver);

			// Notepad, which begins with the keyword, comes first, and Canote, which holds it
			// mid-word, comes last.
			Assert.Equal(new[] { "Notepad", "NoTablesExe", "Canote" }, Find(finder, target, "note"));
			Assert.Equal(new[] { "メモチョウ" }, Find(finder, target, "memo"));
		}

		// The first result per node, as FinderClient lists them.
		static string[] Find(IFinder finder, INode target, string keyword)
		{
			// Keeps the first result for each node id, so each name appears once in ranked order.
			return finder.Find(target, DateTime.MinValue, keyword).SelectMany(i => i)
				.GroupBy(i => i.Node.Id).Select(i => i.First().Node.Name).ToArray();
		}
	}
}
