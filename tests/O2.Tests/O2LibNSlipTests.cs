/*
 * Checks that resolving LocationFullName from a node's LocationNames joins the items with their
 * separators and leaves the stored array unchanged, resolving twice so that any reordering would
 * show.
 */
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class O2LibNSlipTests
	{
		[Fact]
		public void LocationNamesResolveLeavesTheNodesOwnArrayAsItIs()
		{
			var resolver = TestApp.CreateRoot().Resolver;
			var node = new StaticNode(null, NodeId.Root["O2LibNSlip"]["n"], null);
			var names = new[] { new LocationNameItem("a", "/"), new LocationNameItem("b", "/") };
			node.SetProperty(NodeProperties.LocationNames, names);

			// Resolved twice: the same order each time.
			Assert.Equal("a/b", NodeProperties.LocationFullName.Resolve(resolver, node));
			Assert.Equal("a/b", NodeProperties.LocationFullName.Resolve(resolver, node));
			// The first item still being "a" shows the array was not reordered in place.
			Assert.Equal("a", names[0].Name);
		}
	}
}
