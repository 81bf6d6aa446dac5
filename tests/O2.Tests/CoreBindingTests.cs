/*
 * Checks binding in the resolver: commands that link to each other resolve within a time limit, a
 * local executable with bindable arguments becomes a command line, a search URI takes typed text,
 * and an entry whose path is still an argument reads its properties without throwing. Each test
 * builds its own resolver root.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using O2Handler.CommandDatabase;
using O2Handler.LocalFileSystem;
using O2Handler.Namespaces;
using O2Lib;
using O2Lib.Namespaces;
using Xunit;

namespace O2.Tests
{
	public class CoreBindingTests
	{
		[Fact]
		public void CommandsThatLinkToEachOtherStillBindAndResolve()
		{
			var root = TestApp.CreateRoot();
			var db = new CmdDB(new CmdDBXml());
			root.AddNamespace(db);
			var a = db.Root.CreateSubNode("A", UriNs.UriToNodeId("http://example.com/a"));
			var b = db.Root.CreateSubNode("B", a.Id);
			// A and B now link to each other, forming a loop.
			a.LinkTarget = b.Id;

			// The link chain is cut at its depth limit, so neither call runs forever.
			var bind = Task.Run(() => root.Resolver.Bind(a, new INode[] { b }, false));
			Assert.True(bind.Wait(TimeSpan.FromSeconds(10)));
			a.LinkLevel = b.LinkLevel = LinkLevels.Pure;
			var resolve = Task.Run(() => root.Resolver.ResolvePersistentLink(a));
			Assert.True(resolve.Wait(TimeSpan.FromSeconds(10)));
		}

		[Fact]
		public void BindingAnArgumentAndVariablesBuildsTheCommandLineWithoutStartingIt()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				var tool = Path.Combine(dir, "tool.exe");
				var arg = Path.Combine(dir, "my file.txt");
				File.WriteAllText(arg, "x");
				var resolver = TestApp.CreateRoot().Resolver;

				// The path is escaped so it is read literally; {$:UserName} is a variable and {1}
				// is the argument slot.
				var info = LocalFileExecuteInfo.FromBindableStrings(BindableString.Escape(tool), "-u {$:UserName} {1}");
				var node = resolver.GetNodeById(info.ToNodeId());
				// Still needing its argument, it is entered through its bind node.
				Assert.Equal(FolderLevels.Link, node.FolderLevel);
				Assert.NotNull(NodeProperties.LinkTarget.GetValue(node));

				var bound = node.Bind(resolver, new[] { resolver.GetNodeById(LocalFileRoot.FromFilePath(arg)) });
				Assert.Equal(FolderLevels.Command, bound.FolderLevel);
				// The user name comes from Environment.UserName, and the argument path, which
				// contains a space, arrives wrapped in quotes.
				Assert.Equal(tool + " -u " + Environment.UserName + " \"" + arg + "\"", NodeProperties.CommandLine.GetValue(bound));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void SearchUriWaitsForItsArgumentAndBindsTheTypedText()
		{
			var resolver = TestApp.CreateRoot().Resolver;

			var node = resolver.GetNodeById(UriNs.BinableUriToNodeId("http://example.com/search?q={1}"));
			// While {1} is unbound, the node links to its input bind node.
			Assert.Equal(InputBindNs.ToBindNodeId(node.Id), NodeProperties.LinkTarget.GetValue(node));

			var bound = node.Bind(resolver, new INode[] { new InputTextNsNode("cats") });
			// Binding the text "cats" fills {1}, giving the query q=cats.
			Assert.Equal(new Uri("http://example.com/search?q=cats"), NodeProperties.Uri.GetValue(bound));
		}

		[Fact]
		public void AnEntryWhosePathIsStillAnArgumentHasNoPathBasedProperties()
		{
			var resolver = TestApp.CreateRoot().Resolver;

			// The path itself is "{1}", so no file path exists yet.
			var node = resolver.GetNodeById(LocalFileExecuteInfo.FromBindableStrings("{1}", "").ToNodeId());
			Assert.Null(NodeProperties.FilePath.GetValue(node));
			// Read as the layered namespace reads a layer's time: a value, not an exception.
			NodeProperties.GeneralizedNodeId.TryGetValue(node, out NodeId id);
			Assert.Null(id);
			Assert.True(NodeProperties.LastModified.TryGetValue(node, out DateTime time));
			Assert.Equal(DateTime.MinValue, time);
			NodeProperties.Group.TryGetValue(node, out object group);
			Assert.Null(group);
		}
	}
}
