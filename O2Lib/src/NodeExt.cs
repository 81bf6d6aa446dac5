/*
 * Finds a node's child by name at a given time, using the node's own name lookup when it has one
 * and otherwise scanning its folder for the first exact name match.
 */
using System.Linq;
using System;

namespace O2Lib
{
	public static class NodeExt
	{
		public static INode GetSubNodeByName(this INode node, string name, DateTime time)
		{
			var lookup = node as ISubNodeLookupByName;
			if (lookup != null)
				return lookup.GetSubNodeByName(name, time);

			if (node.FolderLevel <= FolderLevels.Normal)
			{
				INodeFolder subs = node.GetFolder(time);
				if (subs != null)
					return subs.Nodes.FirstOrDefault(i => i.Name == name);
			}
			return null;
		}
	}
}
