/*
 * Tests the O2Lib namespaces through fresh resolvers: the method namespace, bind nodes that carry
 * a verb with its arguments, input bind nodes that turn typed text into a bound link, and layered
 * views over several folders. Most checks take a node built by name or by Bind, look it up again
 * by its id and compare the ids, showing that each of these nodes can be rebuilt from its id
 * alone.
 */
using System;
using System.IO;
using System.Linq;
using O2Handler.LocalFileSystem;
using O2Handler.Namespaces;
using O2Lib;
using O2Lib.Namespaces;
using Xunit;

namespace O2.Tests
{
	public class NsO2LibNamespaceTests
	{
		[Fact]
		public void MethodNamespaceListsTheRegisteredMethodsAndMakesANodeForAnyName()
		{
			var resolver = TestApp.CreateRoot().Resolver;
			var methods = resolver.GetNodeById(MethodNs.NamespaceId);

			var names = methods.GetFolder(DateTime.MinValue).Nodes.Select(i => i.Name).ToArray();
			// The comparison is by sequence, so the folder lists the methods in the order
			// NodeMethods.GetMethods gives them.
			Assert.Equal(NodeMethods.GetMethods().Select(i => i.Name), names);
			Assert.Contains("Open", names);
			Assert.Contains("Delete", names);

			var open = resolver.GetNodeById(MethodNs.GetMethodNodeId("Open"));
			Assert.IsType<MethodNsNode>(open);
			Assert.Equal("Open", open.Name);
			// An empty name makes no method node.
			Assert.Null(resolver.GetDeepNode(methods, ""));
		}

		[Fact]
		public void BoundNodeIsFoundAgainByItsIdWithItsInputTextArgumentsAndBindsFurther()
		{
			var resolver = TestApp.CreateRoot().Resolver;
			var verb = resolver.GetNodeById(MethodNs.GetMethodNodeId("Open"));
			// An input text node's id is the namespace id with the text as its sub id.
			var text = resolver.GetNodeById(InputTextNs.NamespaceId.CreateSubId("some text"));
			Assert.Equal("some text", NodeProperties.InputText.GetValue(text));

			// A node that cannot bind keeps its arguments in a bind node.
			var bound = resolver.Bind(verb, new[] { text }, true);
			Assert.IsType<BindNsNode>(bound);
			Assert.Equal(verb.Name, bound.Name);
			var found = resolver.GetNodeById(bound.Id);
			Assert.Equal(bound.Id, found.Id);

			// Binding the found node with one more text node adds a second argument group. Below,
			// its id decodes into the verb and the two groups, one node each, in binding order.
			var twice = found.Bind(resolver, new[] { resolver.GetNodeById(InputTextNs.NamespaceId.CreateSubId("more")) });
			var again = resolver.GetNodeById(twice.Id);
			Assert.Equal(twice.Id, again.Id);
			BindNs.ToVerbAndArgumentsID(again.Id, out NodeId verbId, out NodeId[][] arguments);
			Assert.Equal(verb.Id, verbId);
			Assert.Equal(new[] { text.Id, InputTextNs.NamespaceId.CreateSubId("more") }, arguments.Select(i => i.Single()).ToArray());
		}

		[Fact]
		public void InputBindNodeIsAnEmptyInputFolderWhereTypedTextLinksToTheBoundNode()
		{
			var resolver = TestApp.CreateRoot().Resolver;
			// {1} marks where the first argument's text goes in the URI.
			var search = resolver.GetNodeById(UriNs.BinableUriToNodeId("http://example.com/search?q={1}"));

			// As the search link leads there when the node is entered.
			var input = resolver.GetNodeById(InputBindNs.ToBindNodeId(search.Id));
			Assert.Equal(search.Name, input.Name);
			Assert.Equal(FolderLevels.Normal, input.FolderLevel);
			Assert.True(NodeProperties.IsInputContext.GetValue(input));
			Assert.Empty(input.GetFolder(DateTime.MinValue).Nodes);

			var typed = resolver.GetDeepNode(input, "cats");
			Assert.Equal(input.Id.CreateSubId("cats"), typed.Id);
			// A typed node is named by the input folder's name, then " < " and the text. Its link
			// target is the search URI with cats in place of {1}.
			Assert.Equal(input.Name + " < cats", typed.Name);
			var target = resolver.GetNodeById(NodeProperties.LinkTarget.GetValue(typed));
			Assert.Equal(new Uri("http://example.com/search?q=cats"), NodeProperties.Uri.GetValue(target));
		}

		[Fact]
		public void LayeredFoldersListTheirNodesTogetherAndMergeSameNamedSubFolders()
		{
			var a = TestApp.CreateTempFolder();
			// Each layer has a common folder holding one file, plus a file at its top that the
			// other layer lacks.
			var b = TestApp.CreateTempFolder();
			try
			{
				Directory.CreateDirectory(Path.Combine(a, "common"));
				Directory.CreateDirectory(Path.Combine(b, "common"));
				File.WriteAllText(Path.Combine(a, "common", "x.txt"), "x");
				File.WriteAllText(Path.Combine(b, "common", "y.txt"), "y");
				File.WriteAllText(Path.Combine(a, "a.txt"), "a");
				File.WriteAllText(Path.Combine(b, "b.txt"), "b");
				var resolver = TestApp.CreateRoot().Resolver;

				var layerA = resolver.GetNodeById(LocalFileRoot.FromFilePath(a));
				var layerB = resolver.GetNodeById(LocalFileRoot.FromFilePath(b));
				var layered = resolver.GetNodeById(LayeredNs.ToNodeId(new[] { layerA.Id, layerB.Id }));
				Assert.Equal(FolderLevels.Base, layered.FolderLevel);
				// Binding the namespace to each layer in turn builds the same view.
				var built = resolver.GetNodeById(LayeredNs.NamespaceId).Bind(resolver, new[] { layerA }).Bind(resolver, new[] { layerB });
				Assert.Equal(layered.Id, built.Id);
				// The view's LastModified is the newest of its layers' values.
				var newest = new[] { layerA, layerB }.Max(i => NodeProperties.LastModified.GetValue(i));
				Assert.Equal(newest, NodeProperties.LastModified.GetValue(layered));

				// Its location keeps the common part of the layers' locations and brackets the rest.
				var parent = NodeProperties.LocationFullName.Resolve(resolver, resolver.GetNodeById(layerA.Parent));
				// With both temp folders under the same parent P and named A and B, the location
				// reads P\[A,B].
				Assert.Equal(parent + "\\[" + Path.GetFileName(a) + "," + Path.GetFileName(b) + "]", NodeProperties.LocationFullName.Resolve(resolver, layered));
				// The view is named by that location.
				Assert.StartsWith(NodeProperties.LocationFullName.Resolve(resolver, layered), layered.Name);

				var listed = layered.GetFolder(DateTime.MinValue).Nodes;
				// The shared common folder appears once and comes before the files; a's file
				// precedes b's.
				Assert.Equal(new[] { "common", "a.txt", "b.txt" }, listed.Select(i => i.Name).ToArray());

				// The merged folder is found again by its id, listing both layers.
				var common = resolver.GetNodeById(listed[0].Id);
				Assert.Equal("common", common.Name);
				// The merged folder lists x.txt from the first layer and y.txt from the second.
				Assert.Equal(new[] { "x.txt", "y.txt" }, common.GetFolder(DateTime.MinValue).Nodes.Select(i => i.Name).ToArray());
			}
			finally
			{
				Directory.Delete(a, true);
				Directory.Delete(b, true);
			}
		}
	}
}
