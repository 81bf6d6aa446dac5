/*
 * Serializable mirror of NodeId with public fields, turned back into a NodeId recursively by
 * ToNodeId. The static overload maps null to null, so a missing parent or sub id stays null.
 */
using System;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Lib {
	/// <summary>
	/// <see cref="NodeId"/> に相当する情報のXML上の表現。
	/// </summary>
	[Serializable]
	public class NodeIdXml : DeepCloneable<NodeIdXml> {
		public NodeIdXml Parent;
		public string Name;
		public NodeIdXml[] SubId;

		/// <summary>
		/// <see cref="NodeId"/> へ変換する。
		/// nullはOK
		/// </summary>
		public static NodeId ToNodeId(NodeIdXml value) {
			if (value == null) {
				return null;
			}
			return value.ToNodeId();
		}

		/// <summary>
		/// たまに null を受け取りたいので、
		/// static版がそれを行う。
		/// </summary>
		public NodeId ToNodeId() {
			NodeId[] subId = null;
			if (this.SubId != null) {
				subId = new NodeId[this.SubId.Length];
				for (int i = 0; i < subId.Length; i++) {
					subId[i] = NodeIdXml.ToNodeId(this.SubId[i]);
				}
			}
			// The depth is not stored here, so it is recomputed by the NodeId constructor from the
			// rebuilt parent chain.
			return new NodeId(ToNodeId(this.Parent), this.Name, subId);
		}

		/// <summary>
		/// ハッシュコード
		/// </summary>
		public override int GetHashCode() {
			// Parts are combined by XOR, and null parts add nothing.
			int hashCode = 0;
			if (Parent != null) {
				hashCode ^= Parent.GetHashCode();
			}
			if (Name != null) {
				hashCode ^= Name.GetHashCode();
			}
			if (SubId != null) {
				hashCode ^= SubId.GetHashCodeFromList();
			}
			return hashCode;
		}
	}
}
