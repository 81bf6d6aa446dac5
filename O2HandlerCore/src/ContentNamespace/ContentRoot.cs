/*
 * The root of a content tree built over a source node. It takes its parent and name from the
 * source, keeps the source's URI, and asks ContentNs for the parsed data on first use. Descendants
 * are found by walking a local NodeId level by level. The source's location properties and id are
 * also exposed as its own node properties, with # as the name separator.
 */
using System;
using O2Lib;

namespace O2Handler.ContentNamespace
{
	public class ContentRoot : ContentNodeBase
	{
		private readonly ContentNs ns;
		private readonly INode source;
		private readonly Uri uri;
		private readonly object lockObject = new object();
		private DateTime created = DateTime.MinValue;
		private ContentDataNode data;

		internal ContentRoot(ContentNs ns, INode source)
			: base(source.Parent, source, null, source.Name)
		{
			if (ns == null) throw new ArgumentNullException("ns");
			if (source == null) throw new ArgumentNullException("source");

			this.ns = ns;
			this.source = source;
			this.uri = NodeProperties.Uri.GetValue(source);
		}

		public INode GetNodeByLocalId(NodeId localId)
		{
			if (localId == null) return this;

			var node = (INode)this;

			// Walks depths 0 through Depth inclusive, so Depth 1 makes two steps. Each step loads
			// the current node's folder and picks the child whose local-id name equals that
			// depth's name. A missing folder or name gives null.
			for (int i = 0; i <= localId.Depth; i++)
			{
				var folder = node.GetFolder(DateTime.MinValue);
				if (folder == null) return null;
				node = null;

				var name = localId.GetDepthOf(i).Name;

				foreach (ContentNode n in folder.Nodes)
				{
					if (n.LocalId.Name == name)
					{
						node = n;
						break;
					}
				}

				if (node == null) return null;
			}

			return node;
		}

		protected override ContentDataNode GetContentDataNode()
		{
			// Double-checked: once data is set, the unlocked read skips the lock. A null result
			// from CreateContentData is replaced by Empty, so creation runs only once even when it
			// yields nothing.
			if (this.data != null) return this.data;

			lock (this.lockObject)
			{
				if (this.data == null) this.data = this.ns.CreateContentData(this.source);
				if (this.data == null) this.data = ContentDataNode.Empty;
			}

			return this.data;
		}

		public override ContentRoot Root
		{
			get { return this; }
		}

		public override FolderLevels FolderLevel
		{
			get { return FolderLevels.Many; }
		}

		protected override NodeId GetLinkTarget()
		{
			return null;
		}

		[NodeProperty]
		protected string LocationFullName
		{
			get { return NodeProperties.LocationFullName.GetValueExplicit(this.source); }
		}

		[NodeProperty]
		protected LocationNameItem[] LocationNames
		{
			get { return NodeProperties.LocationNames.GetValueExplicit(this.source); }
		}

		[NodeProperty]
		public Uri Uri
		{
			get { return this.uri; }
		}

		[NodeProperty]
		protected NodeId GeneralizedNodeId
		{
			get { return this.source.Id; }
		}

		[NodeProperty]
		protected string NameSeparator
		{
			get { return "#"; }
		}
	}
}
