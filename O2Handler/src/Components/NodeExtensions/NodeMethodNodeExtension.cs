/*
 * Node property extension for method nodes that returns the command icon's node id as their icon
 * link, under a fixed module id.
 */
using System;
using FrozenLib;
using O2Handler.Namespaces;
using O2Lib;
using O2Lib.Components;

namespace O2Handler.Components.NodeExtensions
{
	[NodePropertyExtension()]
	[NodeExtensionNamespaceAny()]
	public class NodeMethodNodeExtension : NodeExtensionBase, INodePropertyExtension, IFromIdModule
	{
		public Guid Id
		{
			get
			{
				return new Guid("bfd0c20f-b286-4037-b276-72aaa70c2538");
			}
		}

		[ExtendedNodeProperty]
		protected NodeId GetIconLink(NodeMethodNode node)
		{
			return IconNs.NodeId_Command;
		}
	}
}
