using System;
using O2Handler.Components;
using O2Handler.Namespaces;
using O2Lib;
using O2Lib.Namespaces;
using Xunit;

namespace O2.Tests
{
	public class JobSearchUriWizardTests
	{
		/// <summary>
		/// Job 11: the wizard builds a command from a home URI, a result URI and the keyword
		/// searched; the URI node of that command binds a new keyword into the search URI.
		/// </summary>
		[Fact]
		public void WizardCommandBindsANewKeywordInTheEncodingTheSiteUsed()
		{
			var resolver = TestApp.CreateRoot().Resolver;
			Func<string, string, string, string, string> search = (home, result, keyword, next) =>
			{
				var command = UriCommandBuilder.Default.Build(home, result, keyword);
				var node = resolver.GetNodeById(UriNs.BinableUriToNodeId(command));
				return NodeProperties.Uri.GetValue(node.Bind(resolver, new INode[] { new InputTextNsNode(next) })).OriginalString;
			};

			// UTF-8 after the whole home URI.
			Assert.Equal("http://example.com/search?q=%e7%8a%ac&lang=ja",
				search("http://example.com/", "http://example.com/search?q=%E7%8C%AB&lang=ja", "\u732B", "\u72AC"));
			Assert.Equal("http://example.com/{1?<search?q={UrlEncode(InputText,\"utf-8\")}&lang=ja>}",
				UriCommandBuilder.Default.Build("http://example.com/", "http://example.com/search?q=%E7%8C%AB&lang=ja", "\u732B"));
			// Shift_JIS; the home is cut back to its common part before the query.
			Assert.Equal("http://example.com/find?kw=%8c%a2",
				search("http://example.com/find?top=1", "http://example.com/find?kw=%94L", "\u732B", "\u72AC"));
			// The keyword as typed when no encoded form is in the result; no home given.
			Assert.Equal("http://example.com/blog/2020",
				search("", "http://example.com/docs/api", "docs/api", "blog/2020"));
			// A keyword that cannot be found builds nothing.
			Assert.Null(UriCommandBuilder.Default.Build("http://example.com/", "http://example.com/search?q=cat", "dog"));
		}
	}
}
