/*
 * Builds a chain of twenty Normal folders under a new namespace and checks that the full location
 * name of the deepest one is complete.
 */
using O2Lib;
using O2Lib.Components;
using Xunit;

namespace O2.Tests
{
	public class O2LibR1SlipTests
	{
		/// <summary>
		/// A node deeper than MaxLinkDepth still names every folder up to the top.
		/// </summary>
		[Fact]
		public void LocationFullNameWalksUpMoreThanMaxLinkDepthParents()
		{
			var root = TestApp.CreateRoot();
			var id = NodeId.Root.CreateSubId("O2LibR1Deep");
			var top = new StaticNode(NodeId.Root, null, "O2LibR1Deep");
			top.SetFolderLevel(FolderLevels.Normal);
			root.AddNamespace(top.Name, top);
			var folder = top;
			// Each pass makes "d" plus the counter the only child of the previous folder and then
			// steps into it, so d19 ends up twenty levels below O2LibR1Deep.
			for (int i = 0; i < 20; i++)
			{
				var sub = new StaticNode(folder.Id, null, "d" + i);
				sub.SetFolderLevel(FolderLevels.Normal);
				folder.SetFolder(new NodeFolder(new INode[] { sub }));
				folder = sub;
			}

			var name = NodeProperties.LocationFullName.Resolve(root.Resolver, folder);
			Assert.Contains("O2LibR1Deep/d0/", name);
			Assert.EndsWith("/d19", name);
		}
	}
}
