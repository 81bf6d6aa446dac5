/*
 * Defines node properties for shell identity, icons, thumbnails and preview UIs, each with a
 * fallback. A fallback is either a default getter used when a node holds no value, or a resolver
 * that can consult links and other nodes. Icon resolution ties several properties together: it
 * looks for a thumbnail along the link chain, then picks a shared icon node for folders, searches
 * and shortcuts and reads that node's Icon. The item id list and its display text both default
 * from the node's FilePath, and the line UI defaults from NodeLineUIText.
 */
using System;
using FrozenLib.IO;
using FrozenLib.Windows.Shell;
using O2Handler.Components;
using O2Lib;
using O2Handler.Namespaces;
using O2Lib.Components;

namespace O2Handler
{
	public class NodeProperties_O2Handler : NodeProperties_O2HandlerCore
	{
		public static readonly NodeProperties.IDef<ItemIdList> ItemIdList =
			new NodeProperties.Def<ItemIdList>()
			.SetTryGetDefault(ItemIdList_TryGetDefault)
			.SetResolveAsLink();

		public static readonly NodeProperties.IDef<string> ItemIdListDisplay =
			new NodeProperties.Def<string>()
			.SetTryGetDefault(ItemIdListDisplay_TryGetDefault)
			.SetResolveAsLink();

		public static readonly NodeProperties.IDef<NodeId> IconLink =
			new NodeProperties.Def<NodeId>()
			.SetTryGetDefault(IconLink_TryGetDefault);

		public static readonly NodeProperties.IDef<IImageLoader> Icon =
			new NodeProperties.Def<IImageLoader>()
			.SetResolveAsLink()
			.AddTryResolve(Icon_TryResolve);

		public static readonly NodeProperties.IDef<IImageLoader> Thumbnail =
			new NodeProperties.Def<IImageLoader>()
			.SetResolveAsLink();

		public static readonly NodeProperties.IDef<INodeLineUILoader> NodeLineUILoader =
			new NodeProperties.Def<INodeLineUILoader>()
			.SetResolveAsLink()
			.SetTryGetDefault(LineUILoader_TryGetDefault);

		public static readonly NodeProperties.IDef<INodePreviewUILoader> NodePreviewUILoader =
			new NodeProperties.Def<INodePreviewUILoader>()
			.SetResolveAsLink()
			.AddTryResolve(NodePreviewUILoader_TryResolve);

		public static readonly NodeProperties.IDef<IFolderPreviewUILoader> FolderPreviewUILoader =
			new NodeProperties.Def<IFolderPreviewUILoader>()
			.AddTryResolve(FolderPreviewUILoader_TryResolve);

		private static bool ItemIdList_TryGetDefault(INode node, out ItemIdList value)
		{
			LocalPath filePath;
			if (NodeProperties.FilePath.TryGetValue(node, out filePath))
			{
				value = FrozenLib.Windows.Shell.ItemIdList.FromFilePath(filePath);
				return true;
			}

			// With no FilePath there is no default, and the property stays unset.
			value = null;
			return false;
		}

		private static bool ItemIdListDisplay_TryGetDefault(INode node, out string value)
		{
			LocalPath filePath;
			if (NodeProperties.FilePath.TryGetValue(node, out filePath))
			{
				value = filePath;
				return true;
			}

			value = null;
			return false;
		}

		/// <summary>
		/// A dust node gets the dust icon before IconPath is checked. A present IconPath counts as
		/// success even when it is null; in that case the link stays null rather than the property
		/// reporting no value.
		/// </summary>
		private static bool IconLink_TryGetDefault(INode node, out NodeId value)
		{
			value = null;

			if (NodeProperties.IsDust.TryGetValue(node, out bool isDust))
			{
				if (isDust)
				{
					value = IconNs.NodeId_Dust;
					return true;
				}
			}

			if (NodeProperties.IconPath.TryGetValue(node, out string path))
			{
				if (path != null)
				{
					value = IconNs.FromPath(path);
				}

				return true;
			}

			return false;
		}

		private static bool Icon_TryResolve(NodeResolver resolver, INode node, out IImageLoader value)
		{
			// The first node in the link chain that holds a Thumbnail entry decides the outcome. A
			// non-null thumbnail is used as the icon. A null thumbnail stops the walk and falls
			// back to the shared icon node.
			foreach (INode linkNode in resolver.GetLinkChain(node, LinkLevels.Link))
			{
				if (Thumbnail.TryGetValue(linkNode, out value))
				{
					if (value == null) break;
					return true;
				}
			}

			NodeId iconNodeId = GetIconNodeId(resolver, node);

			if (iconNodeId != null)
			{
				INode iconNode = resolver.GetNodeById(iconNodeId);

				if (iconNode != null)
				{
					// The icon node's own Icon value is read directly, so whether it is present or
					// absent is returned as is.
					return Icon.TryGetValue(iconNode, out value);
				}
			}

			value = null;
			return false;
		}

		/// <summary>
		/// Classifies the node after resolving its link. A folder with a CustomFinder gets the
		/// search icon and other folders get the folder icon. A non-folder shortcut gets the link
		/// icon, and anything else gets null, which leaves Icon_TryResolve without a value.
		/// </summary>
		private static NodeId GetIconNodeId(NodeResolver resolver, INode node)
		{
			INode linkNode = resolver.ResolveLink(node, LinkLevels.Link);

			if (linkNode.FolderLevel != FolderLevels.NonFolder)
			{
				if (NodeProperties.CustomFinder.Resolve(resolver, linkNode) != null)
				{
					return IconNs.NodeId_Search;
				}

				return IconNs.NodeId_Folder;
			}

			if (NodeProperties.GetLinkTarget(linkNode, LinkLevels.Shortcut) != null)
			{
				return IconNs.NodeId_Link;
			}

			return null;
		}

		/// <summary>
		/// This mirrors IconLink. A present but null NodeLineUIText still returns true with a null
		/// loader, while an absent text returns false.
		/// </summary>
		private static bool LineUILoader_TryGetDefault(INode node, out INodeLineUILoader value)
		{
			value = null;

			if (NodeProperties.NodeLineUIText.TryGetValue(node, out string text))
			{
				if (text != null)
				{
					//! NodeLineUI はノードごとに生成する (インスタンスを共有すると UI 配置の破綻を引き起こしてしまうため)。
					Func<INodeLineUI> create = () => new NodeLineUI(text);
					value = new NodeLineUILoader(create);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// A preview is offered only when a non-null thumbnail resolves. The factory captures the
		/// node, so each ImagePreviewUI it creates shows that node at the given bounds.
		/// </summary>
		private static bool NodePreviewUILoader_TryResolve(NodeResolver resolver, INode node, out INodePreviewUILoader value)
		{
			value = null;

			if (Thumbnail.Resolve(resolver, node) != null)
			{
				Func<NodePreviewUISize, INodePreviewUI> create = bounds => new Wpf.PreviewUIs.ImagePreviewUI(node, bounds);
				value = new NodePreviewUILoader(create);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Every node gets a folder preview loader, so this resolver always succeeds.
		/// </summary>
		private static bool FolderPreviewUILoader_TryResolve(NodeResolver resolver, INode node, out IFolderPreviewUILoader value)
		{
			value = new FolderPreviewUILoader(() => new Wpf.PreviewUIs.NodesPreviewControl());
			return true;
		}
	}
}
