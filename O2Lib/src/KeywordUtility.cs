/*
 * Offers keyword helpers: an in-order character match, folding of full-width and upper-case
 * characters to lower-case ASCII, and enumeration of every in-order subsequence of a name.
 */
using System;
using System.Collections.Generic;

namespace O2Lib
{
	public static class KeywordUtility
	{
		/// <summary>
		/// Checks that keyword's characters occur in list in order but not necessarily side by
		/// side: "abc" matches "ac" but not "ca". An empty list fails, and an empty keyword matches
		/// any non-empty list.
		/// </summary>
		public static bool IsMatch(string list, string keyword)
		{
			if (list.Length == 0)
				return false;
			if (list.Length < keyword.Length)
				return false;

			int result = 0;
			int kpos = 0;
			while (kpos < keyword.Length)
			{//  "a b c" "a"
				while (list[result] != keyword[kpos])
				{
					if (result == list.Length - keyword.Length + kpos)
						return false; // resultの後ろにキーワードより長い部分がないので無理。
					result++;
				}
				kpos++;
				result++;
			}
			return true;
		}

		public static string NormalizeKeyword(string keyword)
		{
			char[] chs = keyword.ToCharArray();
			for (int i = 0; i < chs.Length; i++)
				ToCharType(ref chs[i]);
			return new string(chs);
		}

		/// <summary>
		/// As an iterator, this method runs the null check on the first MoveNext, not at the call.
		/// </summary>
		public static IEnumerator<string> EnumKeyword(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (0 < name.Length)
			{
				char[] chars = name.ToCharArray();
				char[] temp = new char[chars.Length - 1];
				int[] indices = new int[chars.Length];
				// For each length below the full one, yields every subsequence that keeps index
				// order, lowest indices first; "abc" gives "a", "b", "c", "ab", "ac", "bc", then
				// "abc" last. Repeated characters give repeated strings, and an empty name yields
				// nothing.
				for (int length = 1; length < chars.Length; length++)
				{
					for (int i = 0; i < length; i++)
					{
						indices[i] = i;
						temp[i] = chars[i];
					}
					int tempIdx = length;
					int charIdx = length - 1;
					while (tempIdx == length)
					{
						yield return new string(temp, 0, length);
						tempIdx--;
						while (true)
						{
							charIdx++;
							// A slot may advance only while room remains for the slots after it.
							// Past that, the previous slot is backed up and advanced from its
							// stored index, and backing past slot 0 ends this length.
							if (charIdx <= chars.Length - length + tempIdx)
							{
								temp[tempIdx] = chars[charIdx];
								indices[tempIdx] = charIdx;
								tempIdx++;
								if (tempIdx == length)
									break;
							}
							else
							{
								tempIdx--;
								if (tempIdx == -1)
									break;
								charIdx = indices[tempIdx];
							}
						}
					}
				}
				yield return new string(chars);
			}
		}

		/// <summary>
		/// Folds ch in place: full-width letters and digits shift to ASCII, upper case becomes
		/// lower, and the listed symbols map to ASCII ones. The returned type reflects the original
		/// case. Symbols and unlisted characters give Other, and None is never returned.
		/// </summary>
		public static CharType ToCharType(ref char ch)
		{
			if ('a' <= ch && ch <= 'z')
			{
				return CharType.AlphaLower;
			}
			else if ('A' <= ch && ch <= 'Z')
			{
				ch = (char)(ch + ('a' - 'A'));
				return CharType.AlphaUpper;
			}
			else if ('ａ' <= ch && ch <= 'ｚ')
			{
				ch = (char)(ch + ('a' - 'ａ'));
				return CharType.AlphaLower;
			}
			else if ('Ａ' <= ch && ch <= 'Ｚ')
			{
				ch = (char)(ch + ('a' - 'Ａ'));
				return CharType.AlphaUpper;
			}
			else if ('0' <= ch && ch <= '9')
			{
				return CharType.Number;
			}
			else if ('０' <= ch && ch <= '９')
			{
				ch = (char)(ch + ('0' - '０'));
				return CharType.Number;
			}
			else if (ch == '。')
				ch = '.';
			else if (ch == '．')
				ch = '.';
			else if (ch == '、')
				ch = ',';
			else if (ch == '，')
				ch = ',';
			else if (ch == '／')
				ch = '/';
			else if (ch == '＊')
				ch = '*';
			else if (ch == '＋')
				ch = '+';
			else if (ch == '‐')
				ch = '-';
			else if (ch == '－')
				ch = '-';
			else if (ch == 'ー')
				ch = '-';
			else if (ch == '―')
				ch = '-';
			else if (ch == '；')
				ch = ';';
			else if (ch == '：')
				ch = ':';
			else if (ch == '　')
				ch = ' ';

			else if (ch == '！')
				ch = '!';
			else if (ch == '”')
				ch = '"';
			else if (ch == '＃')
				ch = '#';
			else if (ch == '♯')
				ch = '#';
			else if (ch == '＄')
				ch = '$';
			else if (ch == '％')
				ch = '%';
			else if (ch == '＆')
				ch = '&';
			else if (ch == '’')
				ch = '\'';
			else if (ch == '（')
				ch = '(';
			else if (ch == '）')
				ch = ')';
			else if (ch == '～')
				ch = '~';
			else if (ch == '＝')
				ch = '=';
			else if (ch == '＾')
				ch = '^';
			else if (ch == '￥')
				ch = '\\';
			else if (ch == '｜')
				ch = '|';
			else if (ch == '｀')
				ch = '`';
			else if (ch == '［')
				ch = '[';
			else if (ch == '］')
				ch = ']';
			else if (ch == '｛')
				ch = '{';
			else if (ch == '｝')
				ch = '}';
			else if (ch == '＜')
				ch = '<';
			else if (ch == '＞')
				ch = '>';
			else if (ch == '？')
				ch = '?';
			else if (ch == '＿')
				ch = '_';

			return CharType.Other;
		}

		public enum CharType
		{
			AlphaUpper,
			AlphaLower,
			Number,
			Other,
			None,
		}
	}
}
