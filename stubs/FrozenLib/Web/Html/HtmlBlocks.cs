// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace FrozenLib.Web.Html
{
	/// <summary>
	/// HTML split into a flat list of blocks: text, begin tags, end tags and other markup
	/// (comments, declarations). It is lenient: nothing is nested or checked, and a "&lt;" that
	/// starts no tag is text.
	/// </summary>
	public class HtmlBlocks
	{
		static readonly Regex tagPattern = new Regex(
			@"\G<(?<end>/)?(?<name>[A-Za-z][^\s/>]*)(?<attrs>(?:[^>""']|""[^""]*""|'[^']*')*)>",
			RegexOptions.Compiled);
		static readonly Regex attributePattern = new Regex(
			@"(?<name>[^\s=/>""']+)(?:\s*=\s*(?:""(?<value>[^""]*)""|'(?<value>[^']*)'|(?<value>[^\s>]+)))?",
			RegexOptions.Compiled);

		HtmlBlocks(HtmlBlock[] blocks)
		{
			this.Blocks = blocks;
		}

		public HtmlBlock[] Blocks { get; private set; }

		public static HtmlBlocks Parse(string html)
		{
			if (html == null) throw new ArgumentNullException("html");
			var blocks = new List<HtmlBlock>();
			var position = 0;
			var textStart = 0;
			Action<int> flushText = end =>
			{
				if (end > textStart) blocks.Add(new TextBlock(WebUtility.HtmlDecode(html.Substring(textStart, end - textStart))));
			};
			while (position < html.Length)
			{
				var lt = html.IndexOf('<', position);
				if (lt < 0) break;
				HtmlBlock block = null;
				var end = -1;
				if (string.CompareOrdinal(html, lt, "<!--", 0, 4) == 0)
				{
					var close = html.IndexOf("-->", lt + 4, StringComparison.Ordinal);
					end = close < 0 ? html.Length : close + 3;
					block = new MarkupBlock();
				}
				else if (lt + 1 < html.Length && (html[lt + 1] == '!' || html[lt + 1] == '?'))
				{
					var close = html.IndexOf('>', lt);
					end = close < 0 ? html.Length : close + 1;
					block = new MarkupBlock();
				}
				else
				{
					var m = tagPattern.Match(html, lt);
					if (m.Success)
					{
						end = m.Index + m.Length;
						var name = m.Groups["name"].Value;
						block = m.Groups["end"].Success ? (HtmlBlock)new EndTagBlock(name) : new BeginTagBlock(name, ParseAttributes(m.Groups["attrs"].Value));
					}
				}
				if (block == null)
				{
					position = lt + 1;
					continue;
				}
				flushText(lt);
				blocks.Add(block);
				position = textStart = end;

				// The content of script and style is text up to its end tag.
				var begin = block as BeginTagBlock;
				if (begin != null && (begin.Name.Equals("script", StringComparison.OrdinalIgnoreCase) || begin.Name.Equals("style", StringComparison.OrdinalIgnoreCase)))
				{
					var close = html.IndexOf("</" + begin.Name, position, StringComparison.OrdinalIgnoreCase);
					if (close < 0) close = html.Length;
					if (close > position) blocks.Add(new TextBlock(html.Substring(position, close - position)));
					position = textStart = close;
				}
			}
			flushText(html.Length);
			return new HtmlBlocks(blocks.ToArray());
		}

		static Dictionary<string, string> ParseAttributes(string text)
		{
			var attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (Match m in attributePattern.Matches(text))
			{
				var name = m.Groups["name"].Value;
				// The first of repeated attributes counts, as in browsers.
				if (!attributes.ContainsKey(name))
					attributes.Add(name, WebUtility.HtmlDecode(m.Groups["value"].Value));
			}
			return attributes;
		}
	}

	/// <summary>
	/// One block of an HTML text; Text is its text content (empty for markup).
	/// </summary>
	public abstract class HtmlBlock
	{
		public virtual string Text
		{
			get { return string.Empty; }
		}
	}

	/// <summary>
	/// Text between markup, with character references decoded.
	/// </summary>
	public class TextBlock : HtmlBlock
	{
		readonly string text;

		public TextBlock(string text)
		{
			this.text = text;
		}

		public override string Text
		{
			get { return this.text; }
		}
	}

	/// <summary>
	/// A comment, a declaration such as DOCTYPE, or a processing instruction.
	/// </summary>
	public class MarkupBlock : HtmlBlock
	{
	}

	public class BeginTagBlock : HtmlBlock
	{
		readonly Dictionary<string, string> attributes;

		public BeginTagBlock(string name, Dictionary<string, string> attributes)
		{
			this.Name = name;
			this.attributes = attributes;
		}

		public string Name { get; private set; }

		/// <summary>
		/// The decoded value of the attribute (names ignore case), empty for an attribute without
		/// a value, null when it is absent.
		/// </summary>
		public string this[string name]
		{
			get
			{
				string value;
				return this.attributes.TryGetValue(name, out value) ? value : null;
			}
		}
	}

	public class EndTagBlock : HtmlBlock
	{
		public EndTagBlock(string name)
		{
			this.Name = name;
		}

		public string Name { get; private set; }
	}
}
