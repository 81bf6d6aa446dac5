/*
 * Turns HTML into content nodes. A local file's content node lists the file's named links, with
 * relative targets resolved against the file. An HTTP page served by a local HttpListener is
 * decoded with the charset its content type names.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using O2Handler.ContentNamespace;
using O2Handler.LocalFileSystem;
using O2Handler.Namespaces;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class CoreHtmlContentTests
	{
		[Fact]
		public void HtmlFileContentListsItsNamedLinksWithTargetsResolvedAgainstTheFile()
		{
			var dir = TestApp.CreateTempFolder();
			try
			{
				var file = Path.Combine(dir, "links.html");
				// Five elements are written and three links are expected. The spaced text "
				// Site\n A " reads as Site A, the second Site A with the same href appears only
				// once, and the anchor with no href is left out.
				File.WriteAllText(file,
					"<html><head><link rel=\"help\" href=\"help.html\" title=\"Help\"></head><body>" +
					"<a href=\"http://example.com/a\">  Site\n A </a>" +
					"<a href=\"sub/page.html\" id=\"p\"><b>Page</b></a>" +
					"<a href=\"http://example.com/a\">Site A</a>" +
					"<a name=\"anchor\">no link</a>" +
					"</body></html>");
				var resolver = TestApp.CreateRoot().Resolver;

				// The file node links to its content, as the file extensions give it.
				var fileId = LocalFileRoot.FromFilePath(file);
				var contentId = NodeProperties.LinkTarget.GetValue(resolver.GetNodeById(fileId));
				Assert.Equal(ContentNs.BuildNodeId(fileId), contentId);
				var content = resolver.GetNodeById(contentId);
				Assert.IsType<ContentRoot>(content);
				var links = content.GetFolder(DateTime.MinValue).Nodes;

				Assert.Equal(new[] { "Help", "Site A", "Page" }, links.Select(i => i.Name).ToArray());
				Assert.Equal(UriNs.UriToNodeId(new Uri("http://example.com/a")), NodeProperties.LinkTarget.GetValue(links[1]));
				// The relative href resolves against the file's own URI.
				var page = new Uri(new Uri(file), "sub/page.html");
				Assert.Equal(UriNs.UriToNodeId(page), NodeProperties.LinkTarget.GetValue(links[2]));

				// A link is found again by its id, as the content namespace looks it up.
				Assert.Equal("Page", resolver.GetNodeById(links[2].Id).Name);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void HttpContentIsDecodedWithTheCharsetItsContentTypeNames()
		{
			// A free port, found by letting the system pick one.
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var prefix = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			// The probe only finds a free port, and is stopped so the listener can bind that port.
			probe.Stop();
			var listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			try
			{
				// Answers one request with a body encoded in ISO-8859-1, in which é is a single
				// byte, so it reads back as é only if that charset is used.
				listener.BeginGetContext(ar =>
				{
					var response = listener.EndGetContext(ar).Response;
					var body = Encoding.GetEncoding("iso-8859-1").GetBytes("<a href=\"http://example.com/\">Caf\u00e9</a>");
					response.ContentType = "text/html; charset=iso-8859-1";
					response.OutputStream.Write(body, 0, body.Length);
					response.Close();
				}, null);
				var resolver = TestApp.CreateRoot().Resolver;

				// The content node id is built from the URI node id of page.html under the
				// listener's prefix.
				var content = resolver.GetNodeById(ContentNs.BuildNodeId(UriNs.UriToNodeId(prefix + "page.html")));
				Assert.Equal(new[] { "Caf\u00e9" }, content.GetFolder(DateTime.MinValue).Nodes.Select(i => i.Name).ToArray());
			}
			finally
			{
				listener.Close();
			}
		}
	}
}
