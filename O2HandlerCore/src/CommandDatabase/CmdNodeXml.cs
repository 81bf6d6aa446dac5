/*
 * Node record defaulting to the Command level and the Base link level. The three-argument
 * constructor fills it from live values, converting the target with NodeId.ToXml.
 */
namespace O2Handler.CommandDatabase
{
	using O2Lib;

	public class CmdNodeXml : CmdBaseXml
	{
		public CmdNodeXml()
		{
			this.FolderLevel = FolderLevels.Command;
		}

		public CmdNodeXml(string name, NodeId linkTarget, LinkLevels linkLevel)
			: this()
		{
			this.Name = name;
			this.LinkTarget = NodeId.ToXml(linkTarget);
			this.LinkLevel = linkLevel;
		}

		public NodeIdXml LinkTarget;
		public LinkLevels LinkLevel = LinkLevels.Base;
	}
}
