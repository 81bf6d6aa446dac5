/*
 * Serializable pairing of a node id with that node's flattened keyword records; XmlSerializer
 * needs the parameterless constructor.
 */
using FrozenLib.Collections;

namespace O2Lib.Components
{
	public class KeyHistoryXml
	{
		public NodeIdXml Target;
		public CmdRecordXml[] Records = EmptyArray<CmdRecordXml>.Default;

		public KeyHistoryXml() { }
		public KeyHistoryXml(NodeIdXml target, CmdRecordXml[] records)
		{
			this.Target = target;
			this.Records = records;
		}
	}
}
