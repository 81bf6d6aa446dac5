// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Text;

namespace FrozenLib
{
	public static class StringExt
	{
		/// <summary>
		/// Replaces every occurrence of oldValue, comparing characters after normalizer (e.g.
		/// char.ToLower for a case-insensitive match); the rest of the text is kept as it is.
		/// </summary>
		public static string Replace(this string text, string oldValue, string newValue, Func<char, char> normalizer)
		{
			if (text == null) throw new ArgumentNullException("text");
			if (string.IsNullOrEmpty(oldValue)) throw new ArgumentException("oldValue is empty.", "oldValue");
			var result = new StringBuilder();
			int pos = 0;
			while (pos < text.Length)
			{
				if (pos + oldValue.Length <= text.Length && Matches(text, pos, oldValue, normalizer))
				{
					result.Append(newValue);
					pos += oldValue.Length;
				}
				else
				{
					result.Append(text[pos]);
					pos++;
				}
			}
			return result.ToString();
		}

		static bool Matches(string text, int pos, string value, Func<char, char> normalizer)
		{
			for (int i = 0; i < value.Length; i++)
			{
				if (normalizer(text[pos + i]) != normalizer(value[i]))
					return false;
			}
			return true;
		}
	}
}
