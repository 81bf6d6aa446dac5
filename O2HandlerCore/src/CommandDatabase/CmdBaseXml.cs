/*
 * Serializable record of the fields CmdBase writes in SetToXml; a record without No reads as -1.
 */
namespace O2Handler.CommandDatabase
{
	using System.Xml.Serialization;
	using O2Lib;

	public class CmdBaseXml
	{
		public string Name;
		public FolderLevels FolderLevel;

		/// <summary>
		/// Lets an element named searchDepth fill SearchDepth as well.
		/// </summary>
		[XmlElement("searchDepth")]
		public int ObsoleteField_searchDepth
		{
			get { return this.SearchDepth; }
			set { SearchDepth = value; }
		}

		public long No = -1;
		public int SearchDepth = int.MaxValue;
		public string Description = string.Empty;
	}
}
