/*
 * Describes one content parser for module selection: id, priority, content types, and a
 * case-insensitive file-name regex that is rebuilt whenever FileNamePattern is set. Create copies
 * these values from a parser, and ContentParsers uses the matching methods and
 * NormalizeContentType to pick modules.
 */
using System;
using System.Text.RegularExpressions;
using FrozenLib;

namespace O2Handler
{
	public class ContentParserInfo : ValueClass<ContentParserInfo>
	{
		private static readonly Regex normalizeContentTypeRegex =
			new Regex("^([^; \t]*)?", RegexOptions.Compiled);

		public Guid Id;
		public double Priority;
		public string[] ContentTypes;

		private string fileNamePattern;
		private Regex fileNamePatternRegex;

		public static ContentParserInfo Create(IContentParser parser)
		{
			if (parser == null) throw new ArgumentNullException("parser");

			return new ContentParserInfo
			{
				Id = parser.Id,
				ContentTypes = parser.ContentTypes,
				FileNamePattern = parser.FileNamePattern.ToString(),
				Priority = parser.Priority,
			};
		}

		public bool IsMatchFileName(string name)
		{
			return this.fileNamePatternRegex.IsMatch(name);
		}

		public bool IsMatchContentType(string name)
		{
			foreach (var type in this.ContentTypes)
			{
				// A listed type matches itself or any subtype: text matches text and text/plain,
				// but not textual.
				if (type == name || name.StartsWith(type + "/")) return true;
			}

			return false;
		}

		public string FileNamePattern
		{
			get { return this.fileNamePattern; }
			set
			{
				this.fileNamePattern = value;

				this.fileNamePatternRegex = value == null ? null :
					new Regex(value, RegexOptions.IgnoreCase | RegexOptions.Compiled);
			}
		}

		public static string NormalizeContentType(string value)
		{
			if (value == null) return value;
			// Keeps the text before the first semicolon, space or tab, in lower case: Text/HTML;
			// charset=utf-8 becomes text/html.
			var m = ContentParserInfo.normalizeContentTypeRegex.Match(value);
			return m.Groups[1].Value.ToLower();
		}
	}
}
