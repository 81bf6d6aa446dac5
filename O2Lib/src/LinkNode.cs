using System.Collections.Generic;

namespace O2Lib {
	/// <summary>
	/// <see cref="LinkNodeBase"/>の簡易実装。
	/// </summary>
	public sealed class LinkNode : LinkNodeBase {
		private readonly NodeId linkTarget;
		private LinkLevels linkLevel;
		/// <summary>
		/// Extra properties are looked up first and hide the base class properties with the same
		/// name.
		/// </summary>
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		///<summary> <see cref="LinkNode"/> の新しいインスタンスを初期化。 </summary>
		public LinkNode(NodeId parentId, NodeId id, string name, NodeId linkTarget)
			: base(parentId, id, name) {
			this.linkTarget = linkTarget;
		}

		///<summary> <see cref="LinkNode"/> の新しいインスタンスを初期化。 </summary>
		public LinkNode(NodeId parentId, string idName, string name, NodeId linkTarget)
			: this(parentId, parentId.CreateSubId(idName), name, linkTarget) {
		}

		///<summary> <see cref="LinkNode"/> の新しいインスタンスを初期化。 </summary>
		public LinkNode(NodeId parentId, string name, NodeId linkTarget)
			: this(parentId, name, name, linkTarget) {
		}

		/// <summary>
		/// <see cref="NodeProperties.LinkTarget"/> を得る。
		/// </summary>
		protected override NodeId GetLinkTarget() {
			return linkTarget;
		}

		/// <summary>
		/// <see cref="NamedNodeBase.GetProperty"/> の上書き。
		/// </summary>
		public override bool GetProperty(string name, out object value) {
			if (properties.TryGetValue(name, out value)) {
				return true;
			}

			return base.GetProperty(name, out value);
		}

		/// <summary>
		/// プロパティを設定する。
		/// </summary>
		/// <typeparam name="T">プロパティの型</typeparam>
		/// <param name="def">プロパティの定義</param>
		/// <param name="value">プロパティの値</param>
		public void SetProperty<T>(NodeProperties.IDef<T> def, T value) {
			// Setting the same property twice throws, because Add does not replace an existing
			// key.
			properties.Add(def.Name, value);
		}

		/// <summary>
		/// リンクの具体化水準。
		/// これが <see cref="LinkLevels.Normal"/> 以下であれば次以降の候補の配置を拒否。
		/// </summary>
		public LinkLevels LinkLevel {
			get { return linkLevel; }
			// Defaults to the enum's zero value until it is set.
			set { linkLevel = value; }
		}

		/// <summary>
		/// <see cref="LinkLevel"/> を得る。
		/// </summary>
		protected override LinkLevels GetLinkLevel() {
			return linkLevel;
		}
	}
}
