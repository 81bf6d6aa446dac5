/*
 * Parses a URI string with the full-name parsers, resolves the resulting node and checks its name,
 * parent folder and Uri property; a string with a space in the host parses to null.
 */
using O2Handler.Namespaces;
using O2Lib;
using O2Lib.Components;
using Xunit;

namespace O2.Tests
{
	public class CoreUriParserTests
	{
		[Fact]
		public void UriIsParsedByTheFullNameParsersIntoAUriNodeUnderItsFolder()
		{
			var resolver = TestApp.CreateRoot().Resolver;
			const string uri = "http://example.com/docs/page.html";

			var parsers = new FullNameParserModules();
			var id = parsers.ParseFullName(uri);
			Assert.Equal(UriNs.UriToNodeId(uri), id);

			var node = resolver.GetNodeById(id);
			Assert.Equal(uri, node.Name);
			Assert.Equal(UriNs.UriToNodeId("http://example.com/docs/"), node.Parent);
			Assert.Equal(new System.Uri(uri), NodeProperties.Uri.GetValue(node));
			Assert.Null(parsers.ParseFullName("http://exa mple"));
		}
	}
}
