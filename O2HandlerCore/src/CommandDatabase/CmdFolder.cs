/*
 * A folder of the command database keeps its children in a dictionary keyed by entry number, and
 * Folders is a view of it filtered to subfolders. Children add and remove themselves through
 * items_Add and items_Remove under lockObject, which also guards enumeration and ToXml. Each such
 * change raises a near descendant-changed event here, and OnDescendantChanged passes it on to the
 * owner or, at the top, the database.
 */
namespace O2Handler.CommandDatabase
{
	using System;
	using System.Collections.Generic;
	using FrozenLib.Collections;
	using O2Lib;
    
	public class CmdFolder : CmdBase, INode
	{
		readonly INotifySet<CmdFolder> folders;
		readonly NotifyDictionary<long, CmdBase> items = new NotifyDictionary<long, CmdBase>();
		readonly object lockObject = new object();

		internal CmdFolder(CmdDB db, CmdFolder parent, string name)
			: base(db, parent, name, FolderLevels.Base)
		{
			// The view is built before any child exists, so children created by the XML
			// constructor already appear in it.
			this.folders = items.Values.Make().NotifyOfType<CmdFolder>();

			OnInit();
		}

		internal CmdFolder(CmdDB db, CmdFolder parent, CmdFolderXml data)
			: base(db, parent, data)
		{
			this.folders = items.Values.Make().NotifyOfType<CmdFolder>();

			// setup Items
			foreach (var node in data.SubNodes)
				new CmdNode(db, this, node);

			foreach (var folder in data.SubFolders)
				new CmdFolder(db, this, folder);

			// Each child constructor above has already added itself here through its own OnInit.
			// This folder joins its parent only after all of its children are in place.
			OnInit();
		}

		#region node
		protected override IEnumerable<INode> GetSubNodesOverride()
		{
			lock (lockObject)
			{
				foreach (var node in items.Values)
					yield return node;
			}
		}

		bool IsMainDBRoot
		{
			get
			{
				// Only the root of a database sitting directly under NodeId.Root qualifies, so it
				// alone supplies the "O2Handler" location and the "#" separator.
				return this == DB.Root && DB.Parent == NodeId.Root;
			}
		}

		[NodeProperty]
		string LocationFullName
		{
			get
			{
				return IsMainDBRoot ? "O2Handler" : null;
			}
		}

		[NodeProperty]
		string NameSeparator
		{
			get
			{
				return IsMainDBRoot ? "#" : null;
			}
		}

		[NodeProperty]
		bool IsUseHistory
		{
			get
			{
				return true;
			}
		}

		[NodeProperty]
		bool IsEnumItems
		{
			get
			{
				// The database root does not enumerate its items.
				return this != DB.Root;
			}
		}

		[NodeProperty]
		protected CmdInfoPicking CommandInfoPicking
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region commands

		[NodeMethod]
		public CmdFolder CreateSubFolder(string name)
		{
			return new CmdFolder(DB, this, name);
		}

		public CmdNode CreateSubNode(string name, NodeId linkTarget)
		{
			return new CmdNode(DB, this, name, linkTarget);
		}
		#endregion

		#region properties

		public bool Contains(CmdBase item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			// Walks up from item through Owner. With A holding B holding n, A.Contains(n) visits
			// n, B, then A and returns true.
			do
			{
				if (item == this)
					return true;
				item = item.Owner;
			}
			while (item != null);

			return false;
		}

		public INotifySet<CmdBase> Items
		{
			get
			{
				return items.Values;
			}
		}

		public INotifySet<CmdFolder> Folders
		{
			get
			{
				return folders;
			}
		}

		public override bool CanMoveTo(CmdFolder target)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			// The root, which has no owner, and targets in another database are refused.
			if (Owner == null || DB != target.DB)
				return false;

			// 自分自身や子孫へは移動不能
			var curr = target;
			// Finding this folder among target and its owners means the move would make the folder
			// its own ancestor.
			do
			{
				if (curr == this)
					return false;

				curr = curr.Owner;
			}
			while (curr != null);

			return true;
		}
		#endregion

		public CmdFolderXml ToXml()
		{
			lock (lockObject)
			{
				var xml = new CmdFolderXml();
				SetToXml(xml);

				// make items.
				var folders = new List<CmdFolderXml>();
				var nodes = new List<CmdNodeXml>();

				// Children are split by runtime type. Subfolders recurse into their own ToXml,
				// each taking its own lock, and children of any other type are skipped.
				foreach (CmdBase item in items.Values)
				{
					var node = item as CmdNode;
					if (node != null)
						nodes.Add(node.ToXml());
					else
					{
						var folder = item as CmdFolder;
						if (folder != null)
							folders.Add(folder.ToXml());
					}
				}

				xml.SubFolders = folders.ToArray();
				xml.SubNodes = nodes.ToArray();

				return xml;
			}
		}

		#region change notification

		protected override bool IsDescendantChangedSupported
		{
			get
			{
				return true;
			}
		}

		// 親と掛け合わせ Event を一つに限定する
		protected override void OnDescendantChanged(bool isNear)
		{
			NodeBase owner = this.Owner;
			if (owner == null)
				owner = this.DB;

			// Forwards with isNear false, unlike the true used for direct changes inside this
			// folder.
			owner.RaiseDescendantChangedEvent(false);
		}

		// for CmdBase
		internal void items_Add(CmdBase item)
		{
			lock (lockObject)
			{
				items.Add(item.NO, item);

				RaiseDescendantChangedEvent(true);
			}
		}

		internal void items_Remove(CmdBase item)
		{
			lock (lockObject)
			{
				items.Remove(item.NO);

				RaiseDescendantChangedEvent(true);
			}
		}
		#endregion
	}
}
