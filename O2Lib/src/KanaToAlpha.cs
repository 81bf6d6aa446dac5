/*
 * Converts kana strings to Latin letters using a table of kana/alpha pairs read from tab-separated
 * lines and sorted ordinally. ToAlpha repeatedly takes the longest table entry that prefixes the
 * rest of the input and appends its reading. Characters with no entry are copied unchanged. A
 * small tsu is held back and either doubles the first consonant of the next reading or is written
 * with its own table reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FrozenLib;

namespace O2Lib
{
	public class KanaToAlpha
	{
		public static TableItem[] ReadTable(TextReader reader)
		{
			List<TableItem> list = new List<TableItem>();
			for (; ; )
			{
				TableItem item;
				string line = reader.ReadLine();
				if (line == null)
					break;
				int pos = line.IndexOf('\t');
				// Lines without a tab, or starting with one, are skipped; the alpha part is
				// everything after the first tab.
				if (pos == -1)
					continue;
				if (pos == 0)
					continue;
				item.Kana = line.Substring(0, pos);
				item.Alpha = line.Substring(pos + 1);
				list.Add(item);
			}
			return list.ToArray();
		}

		public KanaToAlpha(TableItem[] table)
		{
			this.table = table;
			// Sorts the caller's array in place, since FindTableItem's binary search needs ordinal
			// order.
			Array.Sort<TableItem>(this.table);
			this.sokuonn = this.FindTableItem("ッ");
		}

		public KanaToAlpha()
			: this(ReadTable(new StringReader(KanaToAlphaResource.KanaToAlpha)))
		{
		}

		public string ToAlpha(string src)
		{
			int pos = 0;
			StringBuilder result = new StringBuilder();
			bool sokuon = false;
			while (pos < src.Length)
			{
				if (src[pos] == '\u30c3')
				{
					if (sokuon)
						result.Append(this.sokuonn.Alpha);
					else
						sokuon = true;
					pos++;
					continue;
				}
				TableItem item = this.FindTableItem(src.Substring(pos));
				// An empty Kana means no entry starts the remaining input.
				if (item.Kana.Length == 0)
				{
					if (sokuon)
					{
						result.Append(this.sokuonn.Alpha);
						sokuon = false;
					}
					result.Append(src.Substring(pos, 1));
					pos++;
					continue;
				}

				// A pending small tsu before a reading that begins with a consonant doubles that
				// letter, so a reading "ka" becomes "kka"; otherwise the table's own reading of
				// the small tsu is written.
				if (sokuon && 0 < item.Alpha.Length && !IsVocable(item.Alpha[0]))
				{
					result.Append(item.Alpha[0]);
					sokuon = false;
				}
				if (sokuon)
				{
					result.Append(this.sokuonn.Alpha);
					sokuon = false;
				}
				result.Append(item.Alpha);
				pos += item.Kana.Length;
			}
			if (sokuon)
				result.Append(this.sokuonn.Alpha);
			return result.ToString();
		}

		public string[] ToAlpha(IList<string> srcList)
		{
			string[] destinationArray = new string[srcList.Count];
			for (int i = 0; i < destinationArray.Length; i++)
				destinationArray[i] = this.ToAlpha(srcList[i]);
			return destinationArray;
		}

		private bool IsVocable(char ch)
		{
			switch (ch)
			{
				case 'a':
				case 'i':
				case 'u':
				case 'e':
				case 'o':
					return true;
			}
			return false;
		}

		private TableItem FindTableItem(string value)
		{
			TableItem result;
			result.Kana = value;
			result.Alpha = string.Empty;
			int i = Array.BinarySearch<TableItem>(this.table, result);
			// ~i is the insertion point, so i becomes the last entry ordinally below value.
			// Walking back from there meets the longest prefix of value first, because every entry
			// between a prefix and value shares that prefix.
			if (i < 0)
				i = ~i - 1;
			for (; 0 <= i; i--)
			{
				result = this.table[i];
				if (result.Kana[0] != value[0])
					break;
				if (value.StartsWith(result.Kana))
					return result;
			}
			result.Kana = string.Empty;
			result.Alpha = string.Empty;
			return result;
		}

		private TableItem[] table;
		private TableItem sokuonn;

		public struct TableItem : IComparable<TableItem>
		{
			public string Kana;
			public string Alpha;

			public int CompareTo(TableItem other)
			{
				return string.CompareOrdinal(this.Kana, other.Kana);
			}

			public override string ToString()
			{
				return this.MemberToString();
			}
		}
	}
}
