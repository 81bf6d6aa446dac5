/*
 * Adds CommandDatabase menu methods and a thumbnail property to command nodes. Each menu method is
 * forwarded to a named method on the logic node, which is looked up through the resolver by
 * CmdDBLogic.NodeId. ShowProperty goes to the edit-command method and Open goes to ShowCmdList.
 */
using System;
using O2Lib;
using O2Lib.Components;

namespace O2Handler.Components.NodeExtensions
{
	[NodeExtensionNamespace("CommandDatabase")]
	[NodeMethodExtension]
	[NodePropertyExtension]
	public class CmdDBExtension : NodeExtensionBase, INodeMethodExtension, INodePropertyExtension, IFromIdModule
	{
		public Guid Id =>
			new Guid("1835b4ec-3656-488d-bf0b-7f5b6bd6e150");

		[ExtendedNodeMethod(NodeMethodModes.Menu)]
		public INodeMethod ShowProperty(CommandDatabase.CmdBase node, NodeResolver resolver)
		{
			return GetLogicMethod(node, resolver, CmdDBLogic.CmdName_EditCmd);
		}

		[ExtendedNodeMethod(NodeMethodModes.Menu)]
		public INodeMethod Open(CommandDatabase.CmdFolder node, NodeResolver resolver)
		{
			return GetLogicMethod(node, resolver, nameof(CmdDBLogic.ShowCmdList));
		}

		[ExtendedNodeProperty(AllowNull = true)]
		public IImageLoader GetThumbnail(CommandDatabase.CmdNode node)
		{
			// Command nodes report a null thumbnail, which AllowNull = true permits.
			return null;
		}

		private INodeMethod GetLogicMethod(INode node, NodeResolver resolver, string name)
		{
			INode logicNode = resolver.GetNodeById(CmdDBLogic.NodeId);
			if (logicNode == null) return null;

			// The clicked node is wrapped in an array inside an array and passed as the only
			// argument set. When the logic node is not found, null is returned instead of a
			// method.
			return logicNode.GetMethod(resolver, name, new[] { new[] { node } });
		}
	}
}
