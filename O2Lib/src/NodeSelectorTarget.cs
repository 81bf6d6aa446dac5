/*
 * Bundles a parent FinderResult and an INodeFolder as one read-only value.
 */
namespace O2Lib
{
	public struct NodeSelectorTarget
	{
		public readonly FinderResult Parent;
		public readonly INodeFolder Folder;

		public NodeSelectorTarget(FinderResult parent, INodeFolder folder)
		{
			this.Parent = parent;
			this.Folder = folder;
		}
	}
}
