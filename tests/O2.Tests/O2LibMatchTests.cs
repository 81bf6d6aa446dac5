using System;
using System.Linq;
using System.Reflection;
using FrozenLib.Framework.ExtensionModule;
using FrozenLib.Threading;
using O2Handler.Configs;
using O2Lib;
using O2Lib.Components;
using Xunit;

namespace O2.Tests
{
	public class O2LibMatchTests
	{
		[Fact]
		public void MainFinderRanksPrefixAboveSkipMatchAndFindsKatakanaByRomaji()
		{
			ExtensionModuleAssemblies.Set(new[]
			{
				typeof(INode).Assembly,
				typeof(O2Handler.AsmKeyOfCore).Assembly,
				typeof(MainFinderConfig).Assembly,
			});
			var main = WpfThread.Create();
			try
			{
				var resolver = new RootNsLookup(new BGThreads(main)).Resolver;
				var target = new StaticNode(null, NodeId.Create("T1Match"), null);
				target.SetFolder(new NodeFolder(new[] { "Canote", "NoTablesExe", "Notepad", "メモチョウ" }
					.Select(i => (INode)new StaticNode(target.Id, null, i)).ToArray()));
				// YomiMatchModes.None: skip matching plus reading matching of kana names.
				var finder = new MainFinderConfig { YomiMatchMode = YomiMatchModes.None }.CreateFinder(resolver);

				Assert.Equal(new[] { "Notepad", "NoTablesExe", "Canote" }, Find(finder, target, "note"));
				Assert.Equal(new[] { "メモチョウ" }, Find(finder, target, "memo"));
			}
			finally
			{
				main.Shutdown();
			}
		}

		// The first result per node, as FinderClient lists them.
		static string[] Find(IFinder finder, INode target, string keyword)
		{
			return finder.Find(target, DateTime.MinValue, keyword).SelectMany(i => i)
				.GroupBy(i => i.Node.Id).Select(i => i.First().Node.Name).ToArray();
		}
	}
}
