// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Text;

namespace FrozenLib.Text
{
	/// <summary>
	/// Kana and kanji helpers for Japanese text.
	/// </summary>
	public static class KanaUtility
	{
		/// <summary>
		/// Full-width forms of the half-width katakana block U+FF61 to U+FF9F.
		/// </summary>
		const string HalfWidthToFull = "。「」、・ヲァィゥェォャュョッーアイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワン゛゜";

		/// <summary>
		/// True when the text holds at least one kanji (CJK ideographs, including the marks 々, 〆
		/// and 〇).
		/// </summary>
		public static bool IsKanzi(string text)
		{
			if (text == null) throw new ArgumentNullException("text");
			foreach (var c in text)
			{
				if (IsKanzi(c)) return true;
			}
			return false;
		}

		public static bool IsKanzi(char c)
		{
			return (c >= '\u4E00' && c <= '\u9FFF') || (c >= '\u3400' && c <= '\u4DBF') ||
				(c >= '\uF900' && c <= '\uFAFF') || (c >= '\u3005' && c <= '\u3007');
		}

		/// <summary>
		/// Hiragana and half-width katakana become full-width katakana; other characters stay.
		/// </summary>
		public static string ToKatakana(string text)
		{
			if (text == null) throw new ArgumentNullException("text");
			var builder = new StringBuilder(text.Length);
			foreach (var c in text)
			{
				if ((c >= '\u3041' && c <= '\u3096') || c == '\u309D' || c == '\u309E')
					builder.Append((char)(c + 0x60));
				else if (c >= '\uFF61' && c <= '\uFF9F')
					builder.Append(HalfWidthToFull[c - 0xFF61]);
				else
					builder.Append(c);
			}
			return builder.ToString();
		}

		/// <summary>
		/// A kana followed by a voiced or semi-voiced sound mark (spacing ゛ ゜ or combining) is
		/// merged into the one voiced kana, e.g. "カ゛" gives "ガ"; a mark that cannot merge stays.
		/// </summary>
		public static string MergeDakuten(string text)
		{
			if (text == null) throw new ArgumentNullException("text");
			var builder = new StringBuilder(text.Length);
			for (var i = 0; i < text.Length; i++)
			{
				var c = text[i];
				if (i + 1 < text.Length)
				{
					var mark = ToCombiningMark(text[i + 1]);
					if (mark != '\0')
					{
						var merged = new string(new[] { c, mark }).Normalize(NormalizationForm.FormC);
						if (merged.Length == 1)
						{
							builder.Append(merged);
							i++;
							continue;
						}
					}
				}
				builder.Append(c);
			}
			return builder.ToString();
		}

		static char ToCombiningMark(char c)
		{
			switch (c)
			{
				case '\u309B':
				case '\u3099':
				case '\uFF9E':
					return '\u3099';
				case '\u309C':
				case '\u309A':
				case '\uFF9F':
					return '\u309A';
				default:
					return '\0';
			}
		}
	}
}
