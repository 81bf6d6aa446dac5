using System.Collections.Generic;
using System.Linq;
using O2Handler.CommandDatabase;
using O2Handler.Namespaces;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class HandlerBuiltinMethodTests
	{
		/// <summary>
		/// Delete as the system key table runs it: the method node Method/Delete opened with the
		/// selected node, resolved by the resolver to the node's own Delete.
		/// </summary>
		[Fact]
		public void DeleteMovesACommandToTheTrashThenRemovesItFromTheDatabase()
		{
			var root = TestApp.CreateRoot();
			var cmdDB = new CmdDB(new CmdDBXml());
			root.AddNamespace(cmdDB);
			var resolver = root.Resolver;
			var cmd = cmdDB.Root.CreateSubNode("Notepad", UriNs.UriToNodeId("http://example.com/"));
			var changes = 0;
			cmdDB.DescendantChanged += (sender, e) => changes++;

			var modified = new List<NodeModifyModes>();
			var errors = new List<string>();
			var delete = resolver.GetNodeById(NodeMethods.Delete.MethodNsNodeId);
			System.Action<INode> invoke = node =>
			{
				var method = resolver.ResolveMethod(delete, NodeMethods.Open, new[] { new[] { node } });
				method.NodeModified += (sender, e) => modified.Add(e.ModifyMode);
				method.Error += (sender, e) => errors.Add(e.Message);
				method.Invoke();
			};

			invoke(cmd);
			Assert.Same(cmd, cmdDB.Trash.Items.Single());
			Assert.Empty(cmdDB.Root.Items);
			Assert.Same(cmd, resolver.GetNodeById(cmd.Id));
			Assert.True(changes > 0);

			// Deleting from the trash drops the command from the database.
			invoke(cmd);
			Assert.Empty(cmdDB.Trash.Items);
			Assert.Null(resolver.GetNodeById(cmd.Id));
			Assert.Equal(new[] { NodeModifyModes.Remove, NodeModifyModes.Remove }, modified.ToArray());

			// The root folder cannot be deleted: the method reports an error.
			invoke(cmdDB.Root);
			Assert.Single(errors);
		}
	}
}
