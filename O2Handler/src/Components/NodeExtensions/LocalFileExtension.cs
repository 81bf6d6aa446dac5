/*
 * Adds methods and properties to nodes in the LocalFile namespace, each read from the node's
 * FilePath and giving null when that path is null. The shell-namespace node id is built by turning
 * the path into an item id list and serves the Open/Root method and the thumbnail and line-UI
 * links, while the icon property wraps the path in a file icon loader.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using O2Lib;
using O2Handler.ShellNamespace;
using O2Handler.LocalFileSystem;
using O2Handler.Windows.Shell;
using FrozenLib.Windows.Shell;
using FrozenLib.IO;

namespace O2Handler.Components.NodeExtensions
{
	[NodeExtensionNamespace("LocalFile")]
	[NodeMethodExtension]
	[NodePropertyExtension]
	public class LocalFileExtension : NodeExtensionBase, INodeMethodExtension, INodePropertyExtension, IFromIdModule
	{
		public System.Guid Id
		{
			get { return new Guid("3f2ce47c-5346-4025-a73a-70650214dfbf"); }
		}

		[ExtendedNodeMethod(NodeMethodModes.Open | NodeMethodModes.Root)]
		public NodeId ShowProperty(LocalFileNodeBase node)
		{
			var path = node.FilePath;
			if (path == null)
				return null;
			return ShellNs.ToNodeId(ItemIdList.FromFilePath(path));
		}

		[ExtendedNodeProperty]
		protected IImageLoader GetIcon(LocalFileNodeBase node)
		{
			var path = node.FilePath;
			if (path == null)
				return null;
			return new FileIconLoader(path, FileIconKinds.None);
		}

		[ExtendedNodeProperty]
		protected NodeId GetThumbnailLink(LocalFileNodeBase node)
		{
			return GetShellNsNodeId(node);
		}

		[ExtendedNodeProperty]
		protected NodeId GetNodeLineUILoaderLink(LocalFileNodeBase node)
		{
			return GetShellNsNodeId(node);
		}

		static NodeId GetShellNsNodeId(LocalFileNodeBase node)
		{
			var path = node.FilePath;
			if (path == null)
				return null;
			return ShellNs.ToNodeId(ItemIdList.FromFilePath(path));
		}

		static string GetFixedName(string name, string description)
		{
			// Group 1 is lazy and the optional extension group runs to the end, so group 1 stops
			// at the first dot: "a.tar.gz" gives "a".
			var regex = new Regex(@"^(.*?)(\..*)?$", RegexOptions.Compiled);
			var m = regex.Match(name);
			name = m.Groups[1].Value;
			// The base name is appended only when the description lacks it, e.g. "Text" and "a"
			// give "Text(a)".
			if (description.Contains(name))
				return description;
			return string.Format("{0}({1})", description, name);
		}
	}
}
