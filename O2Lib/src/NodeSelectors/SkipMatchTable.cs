/*
 * Holds a fixed list of candidate strings packed into one character buffer, with a parallel buffer
 * of word-head flags, and searches them all for skip matches of a keyword. The constructor copies
 * each key into its slice, passing each character by ref to KeywordUtility.ToCharType and marking
 * heads. Search points the keyword's reusable subset lists at each slice in turn and yields the
 * index and priority of every candidate that matches.
 */
using System;
using System.Collections.Generic;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Lib.NodeSelectors
{
	/// <summary>
	/// スキップ一致処理の結果を簡単に切り替えられるようにするためのクラスです。
	/// </summary>
	public class SkipMatchTable
	{
		//============================================================
		#region -- クラス Keyword --
		//============================================================

		public class Keyword
		{
			internal readonly int length;
			internal readonly SkipMatcher<char> matcher;
			/// <summary>
			/// These views are re-pointed at each candidate during Search, so two enumerations over
			/// the same Keyword at once would overwrite each other's view.
			/// </summary>
			internal readonly SubsetList<char> list = new SubsetList<char>();
			internal readonly SubsetList<bool> isHead = new SubsetList<bool>();

			// 内部的なキーワードの正規化を行います。
			public Keyword(string keyword)
			{
				if (keyword == null)
					throw new ArgumentNullException("keyword");

				keyword = KeywordUtility.NormalizeKeyword(keyword);
				this.matcher = new SkipMatcher<char>(keyword.ToCharArray());
				this.length = keyword.Length;
			}
		}

		#endregion
		//============================================================
		#region -- データ --
		//============================================================

		char[] keyTable;
		bool[] isHeadTable;
		IntRange[] items;

		#endregion
		//============================================================
		#region -- 生成 --
		//============================================================

		public SkipMatchTable(string[] keyList)
		{
			// The first pass sizes the shared buffers to the total key length; the second gives
			// each key its start and length.
			int bufferLength = 0;
			for (int i = 0; i < keyList.Length; i++)
				bufferLength += keyList[i].Length;

			this.keyTable = new char[bufferLength];
			this.isHeadTable = new bool[bufferLength];
			this.items = new IntRange[keyList.Length];

			bufferLength = 0;
			for (int i = 0; i < keyList.Length; i++)
			{
				string key = keyList[i];
				this.items[i].Index = bufferLength;
				this.items[i].Length = key.Length;
				this.SetData(bufferLength, key);

				bufferLength += key.Length;
			}
		}

		public struct Result
		{
			public int Index;
			public O2MatchPriority Priority;

			public Result(int index, O2MatchPriority priority)
			{
				this.Index = index;
				this.Priority = priority;
			}
		}

		public IEnumerable<Result> Search(
			string key,
			int usePriorityLimit)
		{
			// An empty key yields no results without building a Keyword.
			if (key.Length == 0)
				return EmptyList<Result>.Default;

			return this.Search(new Keyword(key), usePriorityLimit);
		}

		public IEnumerable<Result> Search(
			Keyword key,
			int usePriorityLimit)
		{
			SkipMatcher<char> matcher = key.matcher;
			SubsetList<char> list = key.list;
			SubsetList<bool> isHead = key.isHead;

			for (int i = 0; i < this.items.Length; i++)
			{
				// 先に参照を設定する。
				list.Set(this.keyTable, this.items[i].Index, this.items[i].Length);

				// Head flags are only pointed at candidates whose characters matched.
				if (matcher.FindFirst(list))
				{
					isHead.Set(this.isHeadTable, this.items[i].Index, this.items[i].Length);
					O2MatchPriority priority = O2MatchPriority.Create(
						matcher.Result, isHead);

					// Other matches are scored only when the candidate is at most usePriorityLimit
					// characters longer than the keyword. With limit 3 and keyword length 2, a
					// 5-character candidate is fully scored and a 6-character one keeps its first
					// match's priority.
					if (this.items[i].Length - key.length <= usePriorityLimit)
					{
						while (matcher.FindNext())
						{
							priority = O2MatchPriority.Max(
								priority,
								O2MatchPriority.Create(matcher.Result, isHead));
						}
					}
					yield return new Result(i, priority);
				}
			}
		}

		void SetData(int index, string key)
		{
			if (key.Length == 0)
				return;

			key.CopyTo(0, this.keyTable, index, key.Length);

			KeywordUtility.CharType lastChar =
				KeywordUtility.ToCharType(ref this.keyTable[index]);
			// The first character of every key is a head.
			this.isHeadTable[index] = true;
			for (int i = 1; i < key.Length; i++)
			{
				KeywordUtility.CharType ch =
					KeywordUtility.ToCharType(ref this.keyTable[index + i]);
				// A character is not a head when it has the same type as the one before it, is of
				// type Other, or is lowercase right after uppercase; in "fooBar" the heads are f
				// and B.
				if (lastChar == ch ||
					ch == KeywordUtility.CharType.Other ||
					(ch == KeywordUtility.CharType.AlphaLower &&
					lastChar == KeywordUtility.CharType.AlphaUpper))
				{
					this.isHeadTable[index + i] = false;
				}
				else
				{
					this.isHeadTable[index + i] = true;
				}
				lastChar = ch;
			}
		}

		#endregion
	}
}
