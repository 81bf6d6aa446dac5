/*
 * Maps each keyword to a list of command records, each holding a chosen result and the UTC time it
 * was last used. Add and Remove accept either a live FinderResult, which is filtered by CanRecord
 * and converted to its XML form, or the XML form directly. Search returns a keyword's results
 * newest first. Recording a result first drops any earlier record with the same LastID, so each
 * target appears once per keyword at its latest position. Add, Remove, Search and ToXml lock the
 * table; the nested CmdRecords lists have no locking of their own.
 */
using System;
using System.Collections.Generic;
using FrozenLib;
using FrozenLib.Collections;
using FrozenLib.IO;

namespace O2Lib.Components
{
	public class KeyHistory
	{
		// [キーワード] → [記録]
		readonly Dictionary<string, CmdRecords> table = new Dictionary<string, CmdRecords>();

		//============================================================
		#region -- 生成 --
		//============================================================

		internal KeyHistory() { }

		/// <summary>
		/// Records loaded from XML keep their stored LastUsed and file order, and are appended
		/// without the de-duplication that Record applies.
		/// </summary>
		internal KeyHistory(CmdRecordXml[] records)
		{
			foreach (CmdRecordXml item in records)
				this.GetRecords(item.Key).Add(item);
		}

		#endregion
		//============================================================
		#region -- 追加除去 --
		//============================================================

		public void Add(string keyword, FinderResult result)
		{
			if (keyword == null)
				throw new ArgumentNullException("keyword");

			if (result == null)
				throw new ArgumentNullException("result");

			// Results not reached from context, or whose node is temporary, are skipped without
			// error.
			if (!CanRecord(result))
				return;

			this.Add(keyword, result.ToXml());
		}

		public void Add(string keyword, FinderResultXml result)
		{
			if (keyword == null)
				throw new ArgumentNullException("keyword");

			// Casting to object compares with null by reference, bypassing any equality operator
			// defined on FinderResultXml.
			if ((object)result == null)
				throw new ArgumentNullException("result");

			lock (this.table)
				this.GetRecords(keyword).Record(result);
		}


		public bool Remove(string keyword, FinderResult result)
		{
			if (keyword == null)
				throw new ArgumentNullException("keyword");

			if (result == null)
				throw new ArgumentNullException("result");

			// Returns false for unrecordable results, since Add never stores them.
			if (!CanRecord(result))
				return false;

			return this.Remove(keyword, result.ToXml());
		}

		public bool Remove(string keyword, FinderResultXml result)
		{
			if (keyword == null)
				throw new ArgumentNullException("keyword");

			if ((object)result == null)
				throw new ArgumentNullException("result");

			lock (this.table)
			{
				CmdRecords records;
				// An unknown keyword yields false; a keyword whose list becomes empty stays in the
				// table.
				if (this.table.TryGetValue(keyword, out records))
					return records.Remove(result);
				else
					return false;
			}
		}

		#endregion
		//============================================================
		#region -- 取得 --
		//============================================================

		/// <summary>
		/// キー入力からノードを検索します。
		/// </summary>
		/// <param name="target">
		/// コマンドが実行されたノード。</param>
		/// <param name="keyword"></param>
		/// <returns>目的のノード。新しく記録されたものから順に並びます。</returns>
		public FinderResultXml[] Search(INode target, string keyword)
		{
			lock (this.table)
			{
				CmdRecords records;
				if (!this.table.TryGetValue(keyword, out records))
					return EmptyArray<FinderResultXml>.Default;

				FinderResultXml[] a = records.GetResults();
				// Records are appended on use, so reversing puts the most recent first; records A,
				// B, C come back as C, B, A.
				Array.Reverse(a);
				return a;
			}
		}

		#endregion
		//============================================================
		#region -- Xml化 --
		//============================================================

		public CmdRecordXml[] ToXml()
		{
			List<CmdRecordXml> l;

			lock (this.table)
			{
				l = new List<CmdRecordXml>();

				// Each keyword's records are flattened with the keyword as Key, and the XML
				// constructor regroups them by that key.
				foreach (KeyValuePair<string, CmdRecords> pair in this.table)
					l.AddRange(pair.Value.ToXml(pair.Key));

				return l.ToArray();
			}
		}

		#endregion
		//============================================================
		#region -- メソッド１ --
		//============================================================

		CmdRecords GetRecords(string key)
		{
			CmdRecords l;
			// Adds an empty list for an unseen key; callers hold the table lock, except during
			// construction.
			if (!this.table.TryGetValue(key, out l))
			{
				l = new CmdRecords();
				this.table.Add(key, l);
			}
			return l;
		}

		#endregion
		//============================================================
		#region -- メソッド２ --
		//============================================================

		static bool CanRecord(FinderResult value)
		{
			return value.FromContext &&
				!NodeProperties.IsTemporary.GetValue(value.Node);
		}

		#endregion
		//============================================================
		#region -- CmdRecord --
		//============================================================

		struct CmdRecord
		{
			public readonly FinderResultXml Result;
			public readonly DateTime LastUsed;

			/// <summary>
			/// New records are stamped with the current UTC time.
			/// </summary>
			public CmdRecord(FinderResultXml result)
				: this(result, DateTime.UtcNow)
			{
			}

			public CmdRecord(FinderResultXml result, DateTime lastUsed)
			{
				if ((object)result == null)
					throw new ArgumentNullException("result");

				this.Result = result;
				this.LastUsed = lastUsed;
			}

			public CmdRecordXml ToXml(string key)
			{
				return new CmdRecordXml()
				{
					Key = key,
					LastUsed = this.LastUsed,
					Result = this.Result
				};
			}
		}

		#endregion
		//============================================================
		#region -- CmdRecords --
		//============================================================

		class CmdRecords
		{
			readonly List<CmdRecord> items = new List<CmdRecord>();

			public void Add(CmdRecordXml value)
			{
				this.items.Add(new CmdRecord(value.Result, value.LastUsed));
			}

			public void Record(FinderResultXml value)
			{
				// 同じノードの記録は最新のものだけを残す。
				ListAlgorithm.RemovesAs<CmdRecord>(
					this.items,
					i => i.Result.LastID == value.LastID);
				// Appending after the removal moves a reused target to the newest position: A, B,
				// C followed by recording A gives B, C, A.
				this.items.Add(new CmdRecord(value));
			}

			public bool Remove(FinderResultXml value)
			{
				for (int i = 0; i < this.items.Count; i++)
				{
					// Unlike Record, which matches on LastID, removal uses full equality of the
					// result and removes only the first match.
					if (object.Equals(this.items[i].Result, value))
					{
						this.items.RemoveAt(i);
						return true;
					}
				}
				return false;
			}

			public FinderResultXml[] GetResults()
			{
				// Copies into a fresh array in insertion order, oldest first, so the caller may
				// reverse it freely.
				FinderResultXml[] a = new FinderResultXml[this.items.Count];
				for (int i = 0; i < a.Length; i++)
					a[i] = this.items[i].Result;
				return a;
			}

			public IEnumerable<CmdRecordXml> ToXml(string key)
			{
				foreach (CmdRecord item in this.items)
					yield return item.ToXml(key);
			}
		}

		#endregion
	}
}
