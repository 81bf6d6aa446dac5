/*
 * Provides a namespace that stacks several nodes as the layers of one node, identified by an id
 * whose sub-ids are the layer ids. Resolving such an id resolves every layer through the
 * application's resolver, which the module passes to the namespace. A layered node's folder
 * collects the children of every layer: same-named sub-folders are merged into a nested layered
 * node, and leaves are listed after them. Layers that share a name give that name to the node;
 * otherwise the name comes from ToLocationNames, which merges the layers' location paths.
 * Properties such as last-modified time, separator and clipboard text are combined across the
 * layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FrozenLib;
using System.Collections;
using FrozenLib.Collections;

namespace O2Lib.Namespaces {
	[NamespaceModule]
	public class LayeredNsModule : INamespaceModule {
		#region INamespaceModule メンバ

		public string Namespace {
			get {
				return LayeredNs.Namespace;
			}
		}

		public INode GetNode(IApplication app) {
			return new LayeredNs(app.Resolver);
		}

		#endregion
	}
	/// <summary>
	/// Root of the Layered namespace; its node ids have an empty name and carry the member node ids
	/// as sub-ids.
	/// </summary>
	public class LayeredNs : NsNodeBase {
		public static readonly string Namespace = "Layered";
		public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);
		
		readonly NodeResolver resolver;

		public LayeredNs(NodeResolver resolver) : base(Namespace) {
			this.resolver = resolver;
		}

		/// <summary>
		/// Null when there are no sub-ids or any one of them fails to resolve at the given time, so
		/// a resolved layered node always has at least one layer.
		/// </summary>
		protected override INode GetNodeByIdImpl(NodeId id, DateTime time) {
			if(id.SubId.Length == 0) return null;

			INode[] nodes = new INode[id.SubId.Length];
			for (int i = 0; i < nodes.Length; i++) {
				nodes[i] = resolver.GetNodeById(id.SubId[i], time);
				if (nodes[i] == null) return null;
			}
			return new LayeredNsNode(this, nodes);
		}

		/// <summary>
		/// Wraps exactly one node as a one-layer node; any other count gives null.
		/// </summary>
		public override INode Bind(NodeResolver resolver, INode[] nodes) {
			if (nodes.Length != 1) return null;

			return new LayeredNsNode(this, new[]{nodes[0]});
		}

		public static NodeId ToNodeId(IEnumerable<NodeId> itemIds) {
			return ToNodeId(itemIds.ToArray());
		}
		public static NodeId ToNodeId(NodeId[] itemIds) {
			return new NodeId(NamespaceId, string.Empty, itemIds);
		}
		public static NodeId[] ToItemIds(NodeId id) {
			return id.SubId;
		}
		internal NodeId ToNodeId(INode[] nodes) {
			NodeId[] ids = new NodeId[nodes.Length];
			for (int i = 0; i < nodes.Length; i++) {
				ids[i] = nodes[i].Id;
			}
			return ToNodeId(ids);
		}

		/// <summary>
		/// Empty and single-element arrays count as common.
		/// </summary>
		internal static bool IsCommonName(INode[] nodes) {
			for (int i = 1; i < nodes.Length; i++) {
				if (nodes[i].Name != nodes[0].Name) {
					return false;
				}
			}
			return true;
		}
		internal static bool IsCommonName(string[] names) {
			for (int i = 1; i < names.Length; i++) {
				if (names[i] != names[0]) {
					return false;
				}
			}
			return true;
		}
		static bool IsCommonName(LocationNameItem[] names) {
			for (int i = 1; i < names.Length; i++) {
				if (names[0].Name != names[i].Name) {
					return false;
				}
			}
			return true;
		}
		static bool IsCommonSeparator(LocationNameItem[] names) {
			for (int i = 1; i < names.Length; i++) {
				if (names[0].Separator != names[i].Separator) {
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Combines the layers' location paths: leading and trailing items with the same name in
		/// every path are kept, and each path's differing middle is gathered into one item
		/// "[...,...]". E.g. [root,a,x] and [root,b,x] give [root, "[a,b]", x].
		/// </summary>
		internal LocationNameItem[] ToLocationNames(INode[] nodes) {
			if(nodes.Length == 0) throw new ArgumentException("nodes");

			var names = new LocationNameItem[nodes.Length][];
			int len = int.MaxValue;
			for (int i = 0; i < names.Length; i++) {
				names[i] = NodeProperties.LocationNames.Resolve(resolver, nodes[i]);
				len = Math.Min(len, names[i].Length);
			}

			var commonNames = new LocationNameItem[nodes.Length];
			List<LocationNameItem> newNames = new List<LocationNameItem>();

			// Scans from the front while every path has the same name at that position; if their
			// separators differ, the default separator is used.
			int head = 0;
			for (; head < len; head++) {
				for (int i = 0; i < names.Length; i++) {
					commonNames[i] = names[i][head];
				}
				if (IsCommonName(commonNames) == false) break;

				var newName = commonNames[0];
				if (IsCommonSeparator(commonNames) == false) {
					newName.Separator = NodeProperties.NameSeparator.DefaultValue;
				}
				newNames.Add(newName);
			}

			// Limits the tail scan to items of the shortest path that the head scan did not take.
			len = len - head;
			int tail = 0;
			for (; tail < len; tail++) {
				for (int i = 0; i < names.Length; i++) {
					commonNames[i] = names[i][names[i].Length - 1 - tail];
				}
				if (IsCommonName(commonNames) == false) break;

				var newName = commonNames[0];
				if (IsCommonSeparator(commonNames) == false) {
					newName.Separator = NodeProperties.NameSeparator.DefaultValue;
				}
				// Each new tail item lies before the previous one, so inserting it at head keeps
				// the path order.
				newNames.Insert(head, newName);
			}

			//残りはかき集める
			StringBuilder sb = new StringBuilder();
			sb.Append("[");
			for (int i = 0; i < names.Length; i++) {
				if (i != 0) sb.Append(",");

				// A path whose items are all shared adds nothing between its commas.
				if (head + tail == names[i].Length) {
					commonNames[i] = new LocationNameItem(string.Empty, string.Empty);
				} else {
					// The middle items are appended in order, the last one by name only; its
					// separator is kept so the combined item's separator can be chosen.
					int end = names[i].Length - tail - 1;
					for (int j = head; j < end; j++) {
						sb.Append(names[i][j]);
					}
					sb.Append(names[i][end].Name);
					commonNames[i] = new LocationNameItem(string.Empty, names[i][end].Separator);
				}
			}
			sb.Append("]");

			// The gathered item takes the separator shared by every path's last middle item, or
			// the default.
			string separator;
			if (IsCommonSeparator(commonNames)) {
				separator = commonNames[0].Separator;
			} else {
				separator = NodeProperties.NameSeparator.DefaultValue;
			}

			newNames.Insert(head, new LocationNameItem(sb.ToString(), separator));

			return newNames.ToArray();
		}
	}
	public class LayeredNsNode : NamedNodeBase, INode {
		readonly bool isRoot;
		readonly INode[] nodes;
		readonly LayeredNs owner;

		/// <summary>
		/// Layers of one name are named by it, as a merged sub folder is; others by their location.
		/// </summary>
		internal LayeredNsNode(LayeredNs owner, INode[] nodes) : this(owner, nodes, !LayeredNs.IsCommonName(nodes)) { }
		internal LayeredNsNode(LayeredNs owner, INode[] nodes, bool isRoot) : base(owner.Id, owner.ToNodeId(nodes), isRoot ? string.Concat(owner.ToLocationNames(nodes)) : nodes[0].Name) 
		{
			this.isRoot = isRoot;
			this.nodes = nodes;
			this.owner = owner;
		}

		/// <summary>
		/// The highest folder level among the layers, and never below Current.
		/// </summary>
		public override FolderLevels FolderLevel {
			get {
				FolderLevels ret = FolderLevels.Current;
				foreach(var node in nodes) {
					if (node.FolderLevel > ret) {
						ret = node.FolderLevel;
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// Skips layers that give no folder; null if no layer has one.
		/// </summary>
		protected override INodeFolder GetFolderOverride(ref DateTime time) {
			List<INodeFolder> folders = new List<INodeFolder>();
			foreach(var node in nodes){
				var folder = node.GetFolder(time);
				if (folder != null) {
					folders.Add(folder);
				}
			}
			if(folders.Count == 0) return null;

			return new NodeFolder(GetSubNodes(folders));
		}
		/// <summary>
		/// Merges the children of all folders: sub-folders sharing a name become one layered node,
		/// and leaves follow unmerged after all the folders.
		/// </summary>
		IEnumerable<INode> GetSubNodes(IEnumerable<INodeFolder> folders) {
			List<INode> nodes = new List<INode>();
			List<INode> subFolders = new List<INode>();
			List<INode> subNodes = new List<INode>();

			foreach (var folder in folders) {
				nodes.AddRange(folder.Nodes);
			}

			// An ordinal sort puts same-named nodes next to each other before they are grouped.
			nodes.Sort((l, r) => string.CompareOrdinal(l.Name, r.Name));

			foreach (var node in nodes) {
				if (node.FolderLevel == FolderLevels.None) {
					subNodes.Add(node);
				} else {
					subFolders.Add(node);
				}
			}
			foreach (var sameName in ListAlgorithm.GroupBy(subFolders, (l, r) => string.Equals(l.Name, r.Name))) {
				yield return GetLayredNsNode(sameName);
			}
			foreach (var node in subNodes) {
				yield return node;
			}
		}
		/// <summary>
		/// A single node is returned unwrapped; several are merged with isRoot false, so the group
		/// takes the first node's name.
		/// </summary>
		public INode GetLayredNsNode(INode[] nodes) {
			//下記は共通のItemが1つの場合のみを想定した処置

			if (nodes.Length == 1) return nodes[0];

			return new LayeredNsNode(owner, nodes, false);
		}

		/// <summary>
		/// LastModified is the latest value among the layers that have one; if none has it, the
		/// base lookup decides.
		/// </summary>
		public override bool GetProperty(string name, out object value) {
			if (name == NodeProperties.LastModified.Name) {
				DateTime max = DateTime.MinValue;
				DateTime lastModified;
				bool returnMax = false;
				foreach (var node in nodes) {
					if (NodeProperties.LastModified.TryGetValue(node, out lastModified)) {
						max = BasicUtility.Max(lastModified, max);
						returnMax = true;
					}
				}
				if (returnMax) {
					value = max;
					return true;
				}
			}
			return base.GetProperty(name, out value);
		}

		/// <summary>
		/// Adds one node as a new last layer and returns a new node; any other count gives null.
		/// </summary>
		public override INode Bind(NodeResolver resolver, INode[] nodes) {
			if (nodes.Length != 1) return null;
			return new LayeredNsNode(owner, ListAlgorithm.Combine(new IList<INode>[] { this.nodes, new INode[] { nodes[0] } }).ToArray());
		}

		/// <summary>
		/// The layers' shared separator, or the default when they differ.
		/// </summary>
		[NodeProperty]
		string NameSeparator {
			get {
				var names = new string[nodes.Length];
				for (int i = 0; i < names.Length; i++) {
					names[i] = NodeProperties.NameSeparator.GetValue(nodes[i]);
				}
				if (LayeredNs.IsCommonName(names)) {
					return names[0];
				}
				return NodeProperties.NameSeparator.DefaultValue;
			}
		}

		[NodeProperty]
		LocationNameItem[] LocationNames {
			get {
				return owner.ToLocationNames(nodes);
			}
		}

		/// <summary>
		/// One line per layer, or null if any layer has no clipboard text.
		/// </summary>
		[NodeProperty(AllowNull=true)]
		protected string ClipboardText {
			get {
				StringBuilder builder = new StringBuilder();
				foreach (var node in nodes) {
					var text = NodeProperties.ClipboardText.GetValue(node);
					if (text == null) return null;
					builder.AppendLine(text);
				}
				return builder.ToString();
			}
		}
		/// <summary>
		/// Open and Delete both return the layer ids, in layer order.
		/// </summary>
		[NodeMethodAttribute(NodeMethodModes.Link)]
		NodeId[] Open() {
			return Id.SubId;
		}
		[NodeMethodAttribute(NodeMethodModes.Link)]
		NodeId[] Delete() {
			return Id.SubId;
		}
	}
}
