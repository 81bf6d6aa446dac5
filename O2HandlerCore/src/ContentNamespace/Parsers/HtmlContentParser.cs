/*
 * Extracts the links from an HTML text into one root content node whose children are the links.
 * The parser walks the parsed blocks in order. A link tag is committed at once. An a tag stays
 * open while the text of the following blocks collects in a builder, and at the closing a that
 * text becomes the link's name when it is non-empty. A commit keeps a link only if it has a
 * non-empty name and its name and target pair has not been seen before, so duplicates are dropped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using FrozenLib;
using FrozenLib.Web.Html;

namespace O2Handler.ContentNamespace.Parsers
{
	[TextContentParser]
	public class HtmlContentParser : ITextContentParser
	{
		#region Property
		public Guid Id
		{
			get { return new Guid("dbc443b8-cfcf-43de-a609-701984bf0c44"); }
		}
		public double Priority
		{
			get { return 0; }
		}
		public Regex FileNamePattern
		{
			get
			{
				// Case-sensitive, so only lower-case extensions match; a new Regex is built on
				// every access.
				return new Regex(@"^.*\.(html|htm|xhtml)$", RegexOptions.Compiled);
			}
		}
		public string[] ContentTypes
		{
			get
			{
				return new string[]{
					"text/html",
					"application/xhtml+xml",
				};
			}
		}
		#endregion

		public ContentDataNode ParseTextContent(string text)
		{
			HtmlBlocks html = HtmlBlocks.Parse(text);
			List<ContentDataNode> links = new List<ContentDataNode>();
			HashSet<ValuePair<string, Uri>> table = new HashSet<ValuePair<string, Uri>>();
			ContentDataNode content = null;
			// Clears content after every call, so a rejected or null link never stays open.
			Action commit = delegate()
			{
				if (content != null && content.Name != null && content.Name.Length != 0)
				{
					ValuePair<string, Uri> pair = new ValuePair<string, Uri>(content.Name, content.LinkTarget);
					if (table.Add(pair))
					{
						links.Add(content);
					}
				}
				content = null;
			};
			StringBuilder builder = new StringBuilder();
			foreach (var block in html.Blocks)
			{
				// Appends the text of every block seen while an a is open, including the closing
				// block itself, before that block is examined.
				if(content != null){
					builder.Append(block.Text);
				}
				BeginTagBlock beginTag = block as BeginTagBlock;
				if (beginTag != null)
				{
					switch (beginTag.Name.ToLower())
					{
						case "link":
							// A link tag without href gives null, which commit drops; index is the
							// count of links committed so far, so an uncommitted link's index is
							// reused by the next.
							content = this.FromTag(beginTag, links.Count);
							commit();
							break;
						case "a":
							// A second a before the closing tag replaces the open one, which is
							// dropped without being committed, and its text with it.
							builder.Remove(0, builder.Length);
							content = this.FromTag(beginTag, links.Count);
							break;
					}
				}
				EndTagBlock endTag = block as EndTagBlock;
				if (endTag != null)
				{
					if (endTag.Name.ToLower() == "a" && content != null)
					{
						// Text from the element replaces a title-derived name only if it is
						// non-empty after normalizing; otherwise the title name stands, or the
						// link is dropped if it has none.
						string name = this.NormalizeName(builder.ToString());
						builder.Remove(0, builder.Length);
						if (name.Length != 0)
						{
							content.Name = name;
						}
						commit();
					}
				}
			}
			// Names the result node "root", with an empty name, holding the links in document
			// order.
			content = new ContentDataNode();
			content.Name = "";
			content.Id = "root";
			content.Nodes = links.ToArray();
			return content;
		}
		private const int MaxNameLength = 128;
		private static Regex whitespaceRunRegex = new Regex(@"[\r\n\t ]+", RegexOptions.Compiled);
		/// <summary>
		/// The lazy group keeps the middle, and the outer runs strip spaces, tabs, line breaks and
		/// U+3000 from both ends.
		/// </summary>
		private static Regex edgeWhitespaceRegex = new Regex(@"^[\r\n\t \u3000]*(.*?)[\r\n\t \u3000]*$", RegexOptions.Compiled);
		private ContentDataNode FromTag(BeginTagBlock tag, int index)
		{
			string title = tag["title"];
			string href = tag["href"];
			if (href == null)
			{
				return null;
			}
			string id = tag["id"];
			ContentDataNode data = new ContentDataNode();
			// RelativeOrAbsolute keeps relative hrefs as relative Uris, and a malformed href makes
			// the Uri constructor throw.
			data.LinkTarget = new Uri(href, UriKind.RelativeOrAbsolute);
			if (id == null)
			{
				// The id comes from the tag's id attribute when present, otherwise from its
				// position, for example "index:2" for the third committed link.
				data.Id = string.Format("index:{0}", index);
			}
			else
			{
				data.Id = string.Format("id:{0}", id);
			}
			if (title != null)
			{
				data.Name = this.NormalizeName(title);
			}
			return data;
		}
		private string NormalizeName(string name)
		{
			// Collapses each whitespace run to one space, trims both ends, then cuts to 128
			// characters; for example, "  Foo\n\n bar " becomes "Foo bar".
			name = whitespaceRunRegex.Replace(name, " ");
			name = edgeWhitespaceRegex.Replace(name, (m) => m.Groups[1].Value);
			if (name.Length > MaxNameLength)
			{
				name = name.Substring(0, MaxNameLength);
			}
			return name;
		}

	}
}
