/*
 * Represents a path of nodes as a chain in which each result points to its parent, the head being
 * the last node. Create builds the chain from a sequence. FullName is computed on first read by
 * joining each ancestor's name and separator with the head's name, then cached. ToXml stores the
 * node ids root first along with the full name, and FinderResultXml.LastID reads back the head's
 * id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FrozenLib;

namespace O2Lib
{
	public class FinderResult
	{
		private readonly FinderResult parent;
		private readonly INode node;
		private string fullName;
		private bool fromContext;

		public static FinderResult Create(IEnumerable<INode> nodes)
		{
			if (nodes == null)
				throw new ArgumentNullException("nodes");
			// An empty sequence gives null; otherwise nodes A, B, C give C, whose parent is B,
			// whose parent is A.
			FinderResult result = null;
			foreach (INode node in nodes)
				result = new FinderResult(result, node);
			return result;
		}

		public FinderResult(FinderResult parent, INode node)
			: this(parent, node, null, true)
		{
		}

		public FinderResult(FinderResult parent, INode node, string fullName, bool fromContext)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			this.parent = parent;
			this.node = node;
			this.fromContext = fromContext;
			this.fullName = fullName;
		}

		public FinderResult Parent
		{
			get { return this.parent; }
		}

		public INode Node
		{
			get { return this.node; }
		}

		public bool FromContext
		{
			get { return this.fromContext; }
		}

		public int Depth
		{
			// The root has depth 0, so C in the chain A, B, C has depth 2.
			get { return GetDepth(this.parent) + 1; }
		}

		public static int GetDepth(FinderResult value)
		{
			if (value == null)
				return -1;
			return value.Depth;
		}

		public string FullName
		{
			get
			{
				if (this.fullName == null)
					this.fullName = this.GetFullNameDefault();
				return this.fullName;
			}
		}

		public IList<FinderResult> Items
		{
			get
			{
				List<FinderResult> result = new List<FinderResult>();
				FinderResult temp = this;
				do
				{
					result.Add(temp);
					temp = temp.parent;
				} while (temp != null);
				result.Reverse();
				return result;
			}
		}

		/// <summary>
		/// Rebuilds the chain, keeping an ancestor only while its child's parent has FolderLevel
		/// Normal; the first non-Normal parent and everything above it are dropped. The copies use
		/// the short constructor, so FullName is recomputed and FromContext is true.
		/// </summary>
		public FinderResult ToLastCurrent()
		{
			if (this.parent == null)
				return this;
			FinderResult parentFr;
			if (this.parent.Node.FolderLevel == FolderLevels.Normal)
				parentFr = this.parent.ToLastCurrent();
			else
				parentFr = null;
			return new FinderResult(parentFr, this.node);
		}

		public FinderResultXml ToXml()
		{
			List<NodeIdXml> nodes = new List<NodeIdXml>();
			for (FinderResult item = this; item != null; item = item.Parent)
				nodes.Add(item.Node.Id.ToXml());
			nodes.Reverse();
			return new FinderResultXml
			{
				Nodes = nodes.ToArray(),
				FullName = this.FullName,
			};
		}

		private string GetFullNameDefault()
		{
			IList<FinderResult> items = this.Items;
			StringBuilder result = new StringBuilder();
			// Every item but the last adds its name and its separator; with separator "/", the
			// chain A, B, C gives "A/B/C".
			for (int i = 0; i < items.Count - 1; i++)
				result.Append(items[i].FolderName);
			result.Append(this.Node.Name);
			return result.ToString();
		}

		private string FolderName
		{
			get { return this.node.Name + NodeProperties.NameSeparator.GetValue(this.node); }
		}
	}

	public class FinderResultXml : ValueClassBase
	{
		public NodeIdXml[] Nodes;
		public string FullName;

		public NodeId LastID
		{
			// ToXml stores the head's id last; an empty Nodes array throws here.
			get { return this.Nodes[this.Nodes.Length - 1].ToNodeId(); }
		}
	}
}
