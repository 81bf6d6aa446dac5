/*
 * Folder record whose folder level defaults to Base; children nest in SubFolders and SubNodes.
 */
namespace O2Handler.CommandDatabase
{
	using O2Lib;

	public class CmdFolderXml : CmdBaseXml
	{
		public CmdFolderXml()
		{
			this.FolderLevel = FolderLevels.Base;
		}

		public CmdFolderXml[] SubFolders;
		public CmdNodeXml[] SubNodes;
	}
}
