/*
 * Exposes the shell's special folders as a namespace with one child node for each value of the
 * CSIDL enumeration. Each child resolves its folder path once, when it is built. If a path is
 * found, the child links to the matching local-file node. Children are created again each time the
 * namespace enumerates them.
 */
using System;
using System.Collections.Generic;
using O2Lib;
using O2Lib.ObjectModel;
using O2Lib.Namespaces;
using FrozenLib.Windows.Shell;
using FrozenLib.Model;
using O2Handler;
using O2Handler.Wpf.Common;
using O2Handler.LocalFileSystem;

namespace O2Handler.Namespaces
{
	[NamespaceModule()]
	public class SpecialFolderNs : NsNodeBase
	{
		public const string Namespace = "SpecialFolder";
		public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);

		public SpecialFolderNs()
			: base(Namespace)
		{
		}

		protected override IEnumerable<INode> GetSubNodesOverride()
		{
			foreach (CSIDL val in Enum.GetValues(typeof(CSIDL)))
				yield return new SpecialFolderNsNode(val);
		}
	}

	public class SpecialFolderNsNode : LinkNodeBase
	{
		private readonly string value;
		/// <summary>
		/// The node name is the enum member's name, and the path is looked up through the shell
		/// when the node is constructed.
		/// </summary>
		public SpecialFolderNsNode(CSIDL nFolder)
			: base(SpecialFolderNs.NamespaceId, nFolder.ToString())
		{
			value = ShellUtility.GetFolderPath(nFolder);
		}

		protected override NodeId GetLinkTarget()
		{
			// With no resolved path the node has no link target.
			if (value == null)
				return null;
			return LocalFileRoot.FromFilePath(value);
		}

		protected override O2Lib.LinkLevels GetLinkLevel()
		{
			return O2Lib.LinkLevels.Plain;
		}

		/// <summary>
		/// Both properties expose the same resolved path; it is null when the shell returned no
		/// path.
		/// </summary>
		[NodeProperty]
		public string Value { get { return value; } }

		[NodeProperty]
		public string NodeLineUIText { get { return value; } }
	}
}
