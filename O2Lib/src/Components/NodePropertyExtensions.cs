/*
 * Finds the extension modules registered for a node's id whose listed property names include the
 * requested one, and asks them in turn. The first module that supplies a value wins; if none does,
 * value is null and the result is false.
 */
using System;

namespace O2Lib.Components
{
	public class NodePropertyExtensions : FromIDModules<NodePropertyExtensions, INodePropertyExtension, NodePropertyExtensionInfo>
	{
		public NodePropertyExtensions()
			: base(typeof(NodePropertyExtensionAttribute), NodePropertyExtensionInfo.Create) { }

		public bool GetNodeProperty(INode node, NodeProperties.IDef def, out object value)
		{
			Predicate<NodePropertyExtensionInfo> filter =
				info => Array.IndexOf(info.PropertyNames, def.Name) != -1;

			foreach (INodePropertyExtension module in GetModules(node.Id, filter))
			{
				if (module.GetNodeProperty(node, def.Name, out value)) { return true; }
			}

			value = null;
			return false;
		}
	}
}
