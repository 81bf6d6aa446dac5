/*
 * Tests how file nodes are read by their extension. A .url internet shortcut links to its URL, a
 * saved command file gives back its CmdInfo, and an executable is named by its version resource or
 * else by its file name. Each test writes files into a temp folder that is removed in finally and
 * builds a fresh resolver. It then inspects the node's properties and the ordered command
 * suggestions from CmdInfoPicking.Create.
 */
using System.IO;
using FrozenLib.IO;
using O2Handler;
using O2Handler.LocalFileSystem;
using O2Handler.Namespaces;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class NsFileExtensionTests
	{
		[Fact]
		public void UrlFileLinksToItsUrlAndGivesItAsACommandNamedAfterTheFile()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				var file = Path.Combine(dir, "Example Page.url");
				File.WriteAllText(file, "[InternetShortcut]\r\nURL=http://example.com/page\r\n");
				var resolver = TestApp.CreateRoot().Resolver;

				var node = resolver.GetNodeById(LocalFileRoot.FromFilePath(file));
				var url = UriNs.UriToNodeId("http://example.com/page");
				Assert.Equal(url, NodeProperties.LinkTarget.GetValue(node));
				Assert.Equal(LinkLevels.Content, NodeProperties.LinkLevel.GetValue(node));

				var picking = CmdInfoPicking.Create(resolver, node);
				Assert.Equal("Example Page", picking.Items[0].Name);
				Assert.Equal(url, picking.Items[0].LinkTarget);
				// The second suggestion links to the shortcut file itself rather than to its URL.
				Assert.Equal(node.Id, picking.Items[1].LinkTarget);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void CommandFileNamedInAnyCaseGivesItsSavedCommand()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				var file = LocalPath.Parse(Path.Combine(dir, "Saved.O2CMD"));
				var saved = new CmdInfo("Site", UriNs.UriToNodeId("http://example.com/"));
				saved.SaveTo(file);
				var resolver = TestApp.CreateRoot().Resolver;

				// The extension matches the name in any case; a saved name is kept.
				var picking = CmdInfoPicking.Create(resolver, LocalFileRoot.FromFilePath(file));
				Assert.Equal("Site", picking.Items[0].Name);
				Assert.Equal(saved.LinkTarget, picking.Items[0].LinkTarget);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void ExeGivesACommandNamedByItsFileDescriptionOrElseByItsFileName()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				// A real program with a version resource, and a file with none.
				var exe = Path.Combine(dir, "tool.exe");
				File.Copy(typeof(NsFileExtensionTests).Assembly.Location, exe);
				var bare = Path.Combine(dir, "bare.exe");
				File.WriteAllText(bare, "not a program");
				var resolver = TestApp.CreateRoot().Resolver;

				var node = resolver.GetNodeById(LocalFileRoot.FromFilePath(exe));
				var picking = CmdInfoPicking.Create(resolver, node);
				// The copied test assembly's file description is O2.Tests, so the first suggestion
				// takes that name; the second keeps the file name with its extension.
				Assert.Equal("O2.Tests", picking.Items[0].Name);
				Assert.Equal(node.Id, picking.Items[0].LinkTarget);
				Assert.Equal("tool.exe", picking.Items[1].Name);

				picking = CmdInfoPicking.Create(resolver, LocalFileRoot.FromFilePath(bare));
				// Without a version resource, the name falls back to the file name without its
				// extension.
				Assert.Equal("bare", picking.Items[0].Name);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
