namespace O2Lib {
	/// <summary>
	/// <see cref="INode.GetTypeName"/> が "Link"、<see cref="INode.Execute"/> が
	/// <see cref="NodeProperties.LinkTarget"/> を返す <see cref="NamedNodeBase"/>。
	/// </summary>
	public abstract class LinkNodeBase : NamedNodeBase {
		/// <summary>
		/// <see cref="NodeProperties.LinkTarget"/> を得る。
		/// </summary>
		protected abstract NodeId GetLinkTarget();

		/// <summary>
		/// <see cref="NamedNodeBase.NamedNodeBase(NodeId, NodeId, string)"/> のシミュレータ。
		/// </summary>
		protected LinkNodeBase(NodeId parentId, NodeId id, string name)
			: base(parentId, id, name) {
		}

		/// <summary>
		/// <see cref="NamedNodeBase.NamedNodeBase(NodeId, string, string)"/> のシミュレータ。
		/// </summary>
		protected LinkNodeBase(NodeId parentId, string idName, string name)
			: base(parentId, idName, name) {
		}

		/// <summary>
		/// <see cref="NamedNodeBase.NamedNodeBase(NodeId, string)"/> のシミュレータ。
		/// </summary>
		protected LinkNodeBase(NodeId parentId, string name)
			: base(parentId, name) {
		}

		/// <summary>
		/// リンクの先のノードのID。
		/// </summary>
		[NodeProperty]
		public NodeId LinkTarget {
			// Computed on every read, so a subclass may return a different target each time.
			get { return GetLinkTarget(); }
		}

		/// <summary>
		/// リンクの具体化水準。
		/// これが <see cref="LinkLevels.Normal"/> 以下であれば次以降の候補の配置を拒否。
		/// </summary>
		[NodeProperty]
		public LinkLevels LinkLevel {
			// Per the summary, a level of Normal or lower stops later candidates from being
			// placed.
			get { return GetLinkLevel(); }
		}

		/// <summary>
		/// <see cref="LinkLevel"/> を得る。
		/// </summary>
		protected virtual LinkLevels GetLinkLevel() {
			// Pure unless a subclass overrides it.
			return LinkLevels.Pure;
		}

		/// <summary>
		/// 実行。
		/// </summary>
		[NodeMethod(NodeMethodModes.Link)]
		protected virtual NodeId Open() {
			// Executing a link yields the target id instead of running anything itself.
			return LinkTarget;
		}
	}
}
