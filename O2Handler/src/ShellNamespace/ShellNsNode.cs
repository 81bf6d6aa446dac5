using System;
using System.Collections.Generic;
using FrozenLib.Windows.Shell;
using O2Handler.Windows.Shell;
using O2Lib;

namespace O2Handler.ShellNamespace
{
	/// <summary>
	/// A shell item under the desktop; its id holds the item id list, one Base64 segment per item,
	/// so ShellNs can find it again.
	/// </summary>
	public class ShellNsNode : NamedNodeBase
	{
		readonly ShellNode node;

		public ShellNsNode(ShellNode node)
			: base(null, ShellNs.ToNodeId(node.ItemIdList), node.Name)
		{
			this.node = node;
		}

		/// <summary>
		/// A shell folder can be as large as a whole drive, so it is heavy: deep finds do not walk
		/// into it.
		/// </summary>
		public override FolderLevels FolderLevel
		{
			get { return this.node.IsFolder ? FolderLevels.Heavy : base.FolderLevel; }
		}

		protected override IEnumerable<INode> GetSubNodesOverride()
		{
			if (!this.node.IsFolder) { yield break; }
			foreach (var i in this.node) { yield return new ShellNsNode(i); }
		}

		[NodeProperty]
		protected ItemIdList ItemIdList
		{
			get { return this.node.ItemIdList; }
		}

		/// <summary>
		/// Null for items outside the file system; Delete and Paste (ShellFileExtension) act on it.
		/// </summary>
		[NodeProperty]
		protected FrozenLib.IO.LocalPath FilePath
		{
			get { return this.node.FilePath; }
		}

		[NodeMethod(NodeMethodModes.RunCurrent)]
		protected void Open()
		{
			ShellUtilityEx.ShellExecute(this.node.ItemIdList, string.Empty, null, ShowWindowCommands.SW_SHOWNORMAL);
		}

		/// <summary>
		/// Local files link their ShowProperty here: the shell's properties dialog of the item.
		/// </summary>
		[NodeMethod(NodeMethodModes.RunCurrent)]
		protected void ShowProperty()
		{
			ShellUtilityEx.ShellExecute(this.node.ItemIdList, string.Empty, "properties", ShowWindowCommands.SW_SHOWNORMAL);
		}

		[NodeProperty]
		protected IImageLoader Icon
		{
			get { return new ShellIconLoader(this.node); }
		}

		[NodeProperty]
		protected IImageLoader Thumbnail
		{
			get { return new ShellThumbnailLoader(this.node); }
		}
	}
}
