/*
 * Stores recently run commands, keyed by target node id plus display name, and shows each one as a
 * link child node. Entries come from a RecentsXml at construction and from Record after a search
 * that ended on exactly one result. ToXml writes them back oldest first by last use. Children are
 * listed newest first, and lookup by id is a linear scan of the store under a lock. Config sets
 * the minimum count the cache keeps.
 */
using System;
using System.Collections.Generic;
using FrozenLib;
using FrozenLib.Collections;
using FrozenLib.Text;

namespace O2Lib.Components {
	/// <summary>
	/// 以前使用したコマンドを格納する名前空間。
	/// </summary>
	public class RecentsNs : NsNodeBase, ICmdRecorder {
		/// <summary>
		/// 名前空間の名前。
		/// </summary>
		public const string Namespace = "Recents";

		private readonly NodeResolver resolver;
		/// <summary>
		/// After construction, every read and write of this store here is done inside lock(items).
		/// </summary>
		private readonly CacheDictionary<Key, Value> items = new CacheDictionary<Key, Value>();
		private RecentsNsConfig config = new RecentsNsConfig();

		/// <summary>
		/// <see cref="RecentsNs"/> の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="resolver">使用する <see cref="NodeResolver"/>。</param>
		/// <param name="xml">初期状態を含んだ <see cref="RecentsXml"/>。</param>
		/// <exception cref="ArgumentNullException">
		/// <pre><paramref name="resolver"/> 又は <paramref name="xml"/> が null。</pre>
		/// </exception>
		public RecentsNs(NodeResolver resolver, RecentsXml xml)
			: base(Namespace) {
			if (resolver == null) { throw new ArgumentNullException("resolver"); }
			if (xml == null) { throw new ArgumentNullException("xml"); }

			this.resolver = resolver;
			// The default config's minimum count is pushed into the store before any saved entries
			// are loaded.
			ApplyConfig();

			foreach (var i in xml.Items) {
				// Saved items lacking an id or a full name are skipped.
				if (i.IsValid()) {
					items.Add(new Key(i), new Value(i));
				}
			}
		}

		/// <summary>
		/// 設定。
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// <pre>値に <c>null</c> を指定しようとした。</pre>
		/// </exception>
		public RecentsNsConfig Config {
			get { return config; }
			set {
				if (value == null) { throw new ArgumentNullException("config"); }

				config = value;
				// The minimum count is copied into the store only here, so later edits to the same
				// config object take effect only when Config is set again.
				ApplyConfig();
			}
		}

		private void ApplyConfig() {
			items.MinCacheCount = config.MinCacheCount;
		}

		/// <summary>
		/// 子孫データベースが自ノードの配下以外もあり得る可能性があるか。
		/// </summary>
		protected override bool IsDescendantChangedSupported {
			get {
				// 他名前空間にコピーすると、そのコピーの子孫にも書き込まれるようになるため。
				// それ以外にも、<see cref="GetSubNodesOverride"/>への
				// リンク先ノードの直接参照が有るため。
				return true;
			}
		}

		/// <summary>
		/// ファインダ用のノード ロケーション。
		/// </summary>
		[NodeProperty]
		protected string LocationFullName {
			get {
				return "最近使用したコマンド";
			}
		}

		/// <summary>
		/// 子ノードを列挙する。
		/// </summary>
		protected override IEnumerable<INode> GetSubNodesOverride() {
			var sorted = GetSortedItems();
			// GetSortedItems sorts by ascending LastUsed, so reversing it puts the most recently
			// used entry first.
			Array.Reverse(sorted);
			foreach (var item in sorted) {
				yield return ToNode(item);
			}
		}

		/// <summary>
		/// IDでノードを引く。
		/// </summary>
		protected override INode GetNodeByIdImpl(NodeId id, DateTime time) {
			// RecentsNsItem builds its id with the target id as its only sub id, so the first sub
			// id recovers that target.
			var tid = id.SubId[0];

			lock (items) {
				// Matches on the key's id alone and returns the first hit, whatever its FullName.
				foreach (var i in items) {
					if (i.Key.Id == tid) {
						return ToNode(i);
					}
				}
			}
			return null;
		}

		private INode ToNode(KeyValuePair<Key, Value> item) {
			return new RecentsNsItem(this, item);
		}

		#region ICmdRecorder

		void ICmdRecorder.Record(INode target, string keyword, FinderResult[] results) {
			// A search with zero or several results is not recorded.
			if (results.Length != 1) { return; }

			var result = results[0].ToLastCurrent();

			// 本当の大元呼び出し。
			var node = resolver.ResolvePersistentLink(result.Node);
			// If the persistent link can't be resolved, nothing is recorded.
			if (node == null) { return; }

			// The stored id is the resolved node's, not that of the result node that linked to it.
			var tid = node.Id;

			// Link解決、失敗は仕方ない。
			var link = resolver.ResolveLink(node, LinkLevels.Normal);
			// 自分は最近NOPO
			if (link.Id == this.Id) { return; }

			lock (items) {
				items.Add(new Key(tid, result.FullName), new Value(node));
			}
			// Listeners are told about the change only after the lock has been released.
			RaiseDescendantChangedEvent(true);
		}

		/// <summary>
		/// Does nothing, so entries can't be removed through this interface.
		/// </summary>
		void ICmdRecorder.Unrecord(INode target, string keyword, FinderResult[] results) {
		}
		#endregion ICmdRecorder

		/// <summary>
		/// <see cref="RecentsXml"/> を得る。
		/// </summary>
		public RecentsXml ToXml() {
			// The saved list is ordered by ascending LastUsed, oldest first.
			var items = GetSortedItems();
			var xml = new RecentsXml();
			xml.Items = new RecentsItemXml[items.Length];
			for (var i = 0; i < items.Length; i++) {
				xml.Items[i] = ToXml(items[i]);
			}
			return xml;
		}

		private static RecentsItemXml ToXml(KeyValuePair<Key, Value> item) {
			return new RecentsItemXml {
				Id = item.Key.Id.ToXml(),
				FullName = item.Key.FullName,
				LastUsed = item.Value.LastUsed,
				IsHeavy = item.Value.IsHeavy,
			};
		}

		private KeyValuePair<Key, Value>[] GetSortedItems() {
			KeyValuePair<Key, Value>[] array;
			lock (items) {
				array = items.ToArray();
			}
			// Only the snapshot is taken under the lock, and the copy is sorted outside it.
			Array.Sort(array, (l, r) => l.Value.CompareTo(r.Value));
			return array;
		}

		/// <summary>
		/// As a struct, its equality compares both Id and FullName, so one id can be stored under
		/// several names.
		/// </summary>
		internal struct Key {
			public readonly NodeId Id;
			public readonly string FullName;

			public Key(RecentsItemXml item) {
				Id = item.Id.ToNodeId();
				FullName = item.FullName;
			}
			public Key(NodeId id, string fullName) {
				Id = id;
				FullName = fullName;
			}
		}

		/// <summary>
		/// Ordering uses LastUsed only, and IsHeavy plays no part in it.
		/// </summary>
		internal struct Value : IComparable<Value> {
			public readonly DateTime LastUsed;
			public readonly bool IsHeavy;

			public Value(RecentsItemXml item) {
				LastUsed = item.LastUsed;
				IsHeavy = item.IsHeavy;
			}
			public Value(DateTime lastUsed, bool isHeavy) {
				LastUsed = lastUsed;
				IsHeavy = isHeavy;
			}

			public Value(INode node) {
				// New entries are stamped with the current UTC time.
				LastUsed = DateTime.UtcNow;
				IsHeavy = NodeProperties.IsHeavy.GetValue(node);
			}

			public int CompareTo(Value other) {
				return LastUsed.CompareTo(other.LastUsed);
			}
		}

		/// <summary>
		/// Link child whose id is the namespace id with the target id as its sub id, and whose name
		/// is the entry's FullName.
		/// </summary>
		private class RecentsNsItem : LinkNodeBase {
			private readonly NodeResolver resolver;
			private readonly NodeId id;
			private readonly Value item;

			public RecentsNsItem(RecentsNs ns, KeyValuePair<Key, Value> item)
				: base(ns.Id, ns.Id.CreateSubId(null, item.Key.Id), item.Key.FullName) {
				resolver = ns.resolver;
				id = item.Key.Id;
				this.item = item.Value;
			}

			protected override NodeId GetLinkTarget() {
				return id;
			}

			protected override LinkLevels GetLinkLevel() {
				// Heavy entries link at the Heavy level, all others at Pure.
				if (item.IsHeavy) { return LinkLevels.Heavy; }
				return LinkLevels.Pure;
			}

			[NodeProperty(AllowNull = true)]
			protected string NodeLineUIText {
				get {
					// Gives text only for a non-heavy entry whose target still resolves and whose
					// location contains the entry name. For example, name "foo" and location
					// "bar/foo" give "bar/foo".
					if (item.IsHeavy) { return null; }

					var node = resolver.GetNodeById(id);
					if (node == null) { return null; }

					var locName = NodeProperties.LocationFullName.Resolve(resolver, node);
					if (locName == null) { return null; }

					// 登録したが消えたノードの場合もあるので、
					// 新しなりそうならLocを優先する
					if (locName.Contains(Name)) {
						return locName;
					}

					// 元ノードがLocを返さず
					// また新鮮に使われたので戻った系は
					// 取り立てて更新せず消されない限り検出すらされない
					return null;
				}
			}

			[NodeProperty]
			protected DateTime LastModified {
				// The entry's last use is reported as its modification time.
				get { return item.LastUsed; }
			}
		}
	}
}
