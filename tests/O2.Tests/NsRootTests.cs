using System;
using System.Linq;
using O2Lib;
using O2Lib.Components;
using Xunit;

namespace O2.Tests
{
	public class NsRootTests
	{
		[Fact]
		public void RootListsModuleAndAddedNamespacesAsLinksThatResolveToTheirNodes()
		{
			// As Program.OnInit joins them: the module namespaces, then the application and recents.
			var root = TestApp.CreateRoot();
			root.AddNamespace(new ApplicationNode(new object()));
			var recents = new RecentsNs(root.Resolver, new RecentsXml());
			root.AddNamespace(recents);
			var resolver = root.Resolver;

			var listed = resolver.GetNodeById(NodeId.Root).GetFolder(DateTime.MinValue).Nodes;
			var names = listed.Select(i => i.Name).ToArray();
			Assert.Equal(names.OrderBy(i => i, StringComparer.Ordinal), names);
			foreach (var ns in new[] { "Application", "Recents", "Variables", "Process", "Method", "Bind", "InputBind", "Layered", "InputText", "VisualTool.Clock" })
				Assert.Contains(ns, names);

			// Each entry links to its namespace under the root, which is the node the lookup gives.
			var link = listed.Single(i => i.Name == "Recents");
			Assert.Equal(NodeId.Root.CreateSubId("Recents"), NodeProperties.LinkTarget.GetValue(link));
			Assert.Same(recents, resolver.GetNodeById(NodeId.Root.CreateSubId("Recents")));
			var method = resolver.GetNodeById(NodeId.Root.CreateSubId("Method"));
			Assert.Same(method, resolver.GetNodeById(NodeId.Root.CreateSubId("Method")));

			// A name taken already cannot be added twice.
			Assert.Throws<ArgumentException>(() => root.AddNamespace(new RecentsNs(resolver, new RecentsXml())));
		}
	}
}
