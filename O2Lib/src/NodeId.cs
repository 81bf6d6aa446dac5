/*
 * Hierarchical node id made of a parent, a name and optional sub ids, with its depth cached as the
 * parent's depth plus one. Equality compares name, parent chain and sub ids, and the hash mixes
 * the same parts. Ancestry checks walk up parents through GetDepthOf, and Namespace is the name of
 * the ancestor one level below Root. ToXml turns the chain into NodeIdXml for saving.
 */
using System;
using System.Text;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Lib {
	/// <summary>
	/// ノードのIDを表す不変情報。
	/// </summary>
	[Serializable]
	public class NodeId : IEquatable<NodeId> {
		private readonly NodeId parent;
		private readonly string name;
		private readonly NodeId[] subId;
		private readonly int depth;

		/// <summary>
		/// 初期値。
		/// </summary>
		public static readonly NodeId Root = Create("root");

		/// <summary>
		/// <see cref="NodeId"/> の新しいインスタンスを初期化します。
		/// </summary>
		public NodeId(NodeId parent, string name, NodeId[] subID) {
			this.name = name;
			this.parent = parent;
			if (parent == null) {
				depth = 0;
			} else {
				// Example: Root is depth 0, and Root["Recents"]["a"] is depth 2.
				depth = parent.depth + 1;
			}
			// The given array is stored as is, not copied.
			this.subId = subID;
		}

		/// <summary>
		/// Without sub ids.
		/// </summary>
		public NodeId(NodeId parent, string name)
			: this(parent, name, null) {
		}

		/// <summary>
		/// 名前のみで作成。親無し。
		/// </summary>
		public static NodeId Create(string name) {
			return new NodeId(null, name, null);
		}

		/// <summary>
		/// 名前のみで作成。親が呼び出し元。
		/// </summary>
		public NodeId CreateSubId(string name) {
			return new NodeId(this, name, null);
		}

		/// <summary>
		/// 名前と追加情報で作成。親が呼び出し元。
		/// </summary>
		public NodeId CreateSubId(string name, params NodeId[] subID) {
			return new NodeId(this, name, subID);
		}

		/// <summary>
		/// ノードの名前。
		/// </summary>
		public string Name {
			get { return name; }
		}

		/// <summary>
		/// 親ノードのID。
		/// </summary>
		public NodeId Parent {
			get { return parent; }
		}

		/// <summary>
		/// 追加情報。
		/// サブIDの利用の仕方はノードに依存します。
		/// </summary>
		public NodeId[] SubId {
			get { return subId; }
		}

		/// <summary>
		/// 自ノードの深度。
		/// </summary>
		public int Depth {
			get { return depth; }
		}

		/// <summary>
		/// 名前空間。
		/// </summary>
		public string Namespace {
			get {
				if (!this.StartsWith(Root)) {
					return null;
				}

				// Root, and any other id at depth 0, has no namespace.
				if (this.Depth <= Root.depth) {
					// 名前空間自体はNamespaceを持たない
					return null;
				}

				// Example: for root/Recents/a at depth 2, the ancestor at depth 1 is root/Recents,
				// so the result is "Recents".
				NodeId nsId = this.GetDepthOf(Root.Depth + 1);
				if (nsId == null) {
					return null;
				}

				return nsId.Name;
			}
		}

		/// <summary>
		/// 最深部ノード名を選択して再構築するなど。
		/// </summary>
		public NodeId this[string name] {
			get {
				return this.CreateSubId(name);
			}
		}

		/// <summary>
		/// 指定した深さに達するまで親を遡る。
		/// </summary>
		public NodeId GetDepthOf(int depth) {
			// Valid depths run from 0 to this id's own depth, and asking for its own depth returns
			// the id itself.
			if (depth < 0 || this.depth < depth) {
				throw new ArgumentOutOfRangeException("depth");
			}

			var result = this;
			while (result.depth > depth) {
				result = result.parent;
			}
			return result;
		}

		/// <summary>
		/// 指定IDの子孫、孫、ひ孫……であるか。
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// <pre><paramref name="id"/> が null。</pre>
		/// </exception>
		public bool StartsWith(NodeId id) {
			if (id == null) { throw new ArgumentNullException("id"); }

			if (this.depth < id.depth) { return false; }
			// The ancestor at that depth is compared by value, through the overloaded == and
			// Equals.
			return this.GetDepthOf(id.depth) == id;
		}

		/// <summary>
		/// 指定IDの子か。
		/// </summary>
		public bool IsChildOf(NodeId id) {
			// An id is not its own child, and any deeper descendant counts, not only direct
			// children.
			return this.StartsWith(id) && this.depth > id.depth;
		}

		/// <summary>
		/// 等しいか。
		/// </summary>
		public override bool Equals(object obj) {
			var other = obj as NodeId;
			if (other == null) {
				return false;
			}

			return this.Equals(other);
		}

		/// <summary>
		/// 等しいか。
		/// </summary>
		public bool Equals(NodeId other) {
			if (object.ReferenceEquals(other, null)) {
				return false;
			}

			// NameはDepthと被るが、<see cref="NodeIdXml"/> にするために入れた。
			if (!object.Equals(this.name, other.Name)) {
				return false;
			}

			// The parent comparison recurses, so equality checks the whole chain up to the
			// parentless top.
			if (!object.Equals(this.parent, other.parent)) {
				return false;
			}
			return this.subId.ListEquals(other.subId);
		}

		/// <summary>
		/// ハッシュコード。
		/// </summary>
		public override int GetHashCode() {
			// nameは変なやつかもしれないので
			int hash = BasicUtility.ToHashCode(name);
			if (parent != null) {
				// Combined by XOR from the same parts Equals checks, so equal ids give equal
				// hashes.
				hash ^= parent.GetHashCode();
				// そっちと食い違ったらnameが食い違わない限り
				// Equalsの時間が伸びるだけだと思われる
			}
			if (this.subId != null) {
				hash ^= this.subId.GetHashCodeFromList();
			}
			return hash;
		}

		/// <summary>
		/// イメージ文字列。多すぎで判別しにくいので重そう
		/// </summary>
		public override string ToString() {
			var result = new StringBuilder();
			if (this.parent != null) {
				// Example: an id "a" under root/Recents with sub id root/b prints as
				// "root/Recents/a{root/b}", and a null name adds nothing.
				result.Append(this.parent.ToString());
				result.Append("/");
			}

			result.Append(this.name);
			if (this.subId != null) {
				result.Append("{");
				for (int i = 0; i < this.subId.Length; i++) {
					if (i != 0) {
						result.Append(",");
					}
					result.Append(this.subId[i]);
				}
				result.Append("}");
			}
			return result.ToString();
		}

		/// <summary>
		/// XMLへの構造化された情報を得る。
		/// Equals と GetHashCode の抽象性を XML に落とし込む手段。
		/// </summary>
		public NodeIdXml ToXml() {
			return ToXml(this);
		}

		/// <summary>
		/// null対応版 <see cref="ToXml()"/>。
		/// </summary>
		public static NodeIdXml ToXml(NodeId id) {
			// Null maps to null, which ends the recursion at a parentless id and keeps null sub
			// ids.
			if (id == null) {
				return null;
			}
			var result = new NodeIdXml();
			result.Parent = NodeId.ToXml(id.Parent);
			result.Name = id.Name;
			if (id.SubId != null) {
				result.SubId = new NodeIdXml[id.SubId.Length];
				for (int i = 0; i < result.SubId.Length; i++) {
					result.SubId[i] = NodeId.ToXml(id.SubId[i]);
				}
			}
			return result;
		}

		/// <summary>
		/// 等しいか。
		/// </summary>
		public static bool operator ==(NodeId l, NodeId r) {
			// object.Equals returns true for two nulls, false when only one is null, and otherwise
			// calls the overridden Equals.
			return object.Equals(l, r);
		}

		/// <summary>
		/// 等しくないか。
		/// </summary>
		public static bool operator !=(NodeId l, NodeId r) {
			return !(l == r);
		}
	}
}
