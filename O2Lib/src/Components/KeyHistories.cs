/*
 * Keeps one keyword history per node, keyed by node id, rebuilt from its XML form and written back
 * to it. GetHistory returns null for nodes whose IsUseHistory property is off. For other nodes it
 * looks up the history, or creates one on request, under a lock on the shared table. The
 * ICmdRecorder hooks pass a keyword and its single result to that history and then raise Modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using FrozenLib.IO;

namespace O2Lib.Components
{
	/// <summary>
	/// ノードに結びつけられたキーの履歴を保管します。
	/// </summary>
	public class KeyHistories : ICmdRecorder
	{
		//============================================================
		#region -- データ --
		//============================================================

		readonly Dictionary<NodeId, KeyHistory> table = new Dictionary<NodeId, KeyHistory>();

		#endregion
		//============================================================
		#region -- 構築 --
		//============================================================

		public KeyHistories(KeyHistoriesXml xml)
		{
			if (xml == null)
				throw new ArgumentNullException("xml");

			// Two entries with the same target id in the XML make Dictionary.Add throw.
			foreach (KeyHistoryXml item in xml.Histories)
			{
				this.table.Add(
					item.Target.ToNodeId(),
					new KeyHistory(item.Records));
			}
		}

		#endregion
		//============================================================
		#region -- 取得 --
		//============================================================

		public KeyHistory GetHistory(INode target, bool create)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			// Returning before touching the table means no entry is ever created for such nodes.
			if (!NodeProperties.IsUseHistory.GetValue(target))
			{
				// キー履歴を使用しない。
				return null;
			}

			NodeId id;
			KeyHistory history;

			lock (this.table)
			{
				id = target.Id;

				if (!this.table.TryGetValue(id, out history))
				{
					// With create false, a missing id leaves history null, which callers treat as
					// nothing to do.
					if (create)
					{
						history = new KeyHistory();
						this.table.Add(id, history);
					}
				}
			}

			return history;
		}

		#endregion
		//============================================================
		#region -- Xml化 --
		//============================================================

		public KeyHistoriesXml ToXml()
		{
			List<KeyHistoryXml> l;

			lock (this.table)
			{
				l = new List<KeyHistoryXml>();

				foreach (KeyValuePair<NodeId, KeyHistory> pair in this.table)
				{
					l.Add(new KeyHistoryXml(
						pair.Key.ToXml(),
						pair.Value.ToXml()));
				}

				// The snapshot is built inside the lock, so GetHistory on another thread cannot
				// add entries while the table is enumerated.
				return new KeyHistoriesXml() { Histories = l.ToArray() };
			}
		}

		#endregion
		//============================================================
		#region -- ICmdRecorder --
		//============================================================

		void ICmdRecorder.Record(INode target, string keyword, FinderResult[] results)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			if (keyword == null)
				return;

			// Only a single, unambiguous result is recorded; zero or several results leave the
			// history unchanged.
			if (results.Length != 1)
				return;

			// create is true, so the first record for a node makes its history; null here means
			// the node does not use history.
			KeyHistory history = this.GetHistory(target, true);
			if (history == null)
				return;

			history.Add(keyword, results[0]);
			this.RaiseModifiedEvent();
		}

		void ICmdRecorder.Unrecord(INode target, string keyword, FinderResult[] results)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			if (keyword == null)
				return;

			if (results.Length != 1)
				return;

			// Unrecording never creates a history, because a node without one has nothing to
			// remove.
			KeyHistory history = this.GetHistory(target, false);
			if (history == null)
				return;

			history.Remove(keyword, results[0]);

			// Modified is raised whatever Remove returned.
			this.RaiseModifiedEvent();
		}

		#endregion
		//============================================================
		#region -- イベント --
		//============================================================

		public event EventHandler Modified;

		private void RaiseModifiedEvent()
		{
			// Copying the delegate first keeps a handler removed on another thread from turning
			// the field null between the check and the call.
			EventHandler e = this.Modified;
			if (e != null)
				e(this, EventArgs.Empty);
		}

		#endregion
	}
}
