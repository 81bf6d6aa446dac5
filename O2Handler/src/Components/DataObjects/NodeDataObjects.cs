/*
 * Moves nodes to and from a clipboard-style data object. Export writes the nodes' clipboard text
 * as Unicode text and their command infos as a command-info array. Import reads that array back
 * into command-info pickings. Each export part is skipped entirely when any node lacks its value,
 * so the data object ends up holding the text, the array, both or neither. The importer lists the
 * node-id data object's id as its only low-level id and has no high-level ids.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using FrozenLib;
using O2Lib;
using O2Lib.Components;

namespace O2Handler.Components.DataObjects
{
	[DataObjectExporter]
	[DataObjectImporter]
	public class NodeDataObjects : IDataObjectExporter, IDataObjectImporter
	{
		#region Fields & Properties

		public static readonly Guid Id = new Guid("1b8d61da-a6ed-4d0a-a3c1-9dbb0a557eef");
		Guid IDataObjectImporter.Id
		{
			get
			{
				return Id;
			}
		}
		Guid IDataObjectExporter.Id
		{
			get
			{
				return Id;
			}
		}

		Guid[] IDataObjectImporter.LowLevelIds
		{
			get
			{
				return new Guid[] {
					NodeIdDataObjects.Id,
				};
			}
		}
		Guid[] IDataObjectImporter.HighLevelIds
		{
			get
			{
				return new Guid[0];
			}
		}

		public string[] Formats
		{
			get
			{
				return new[] {
					O2DataFromats.CmdInfoArray,
				};
			}
		}

		#endregion

		#region IDataObjectImporter メンバ

		/// <summary>
		/// Returns null when the data object carries no CmdInfo array; otherwise each entry is
		/// wrapped in a CmdInfoPicking in the same order, and an empty array yields an empty set.
		/// </summary>
		public ImportedCmdInfoSet Import(NodeResolver resolver, IDataObject dataObject)
		{
			CmdInfo[] cmdInfos = dataObject.GetData(O2DataFromats.CmdInfoArray) as CmdInfo[];
			if (cmdInfos != null) {
				CmdInfoPicking[] result = new CmdInfoPicking[cmdInfos.Length];
				for (int i = 0; i < result.Length; i++) {
					result[i] = new CmdInfoPicking(cmdInfos[i]);
				}
				return new ImportedCmdInfoSet(result);
			} else {
				return null;
			}
		}

		public string[] Namespaces
		{
			get
			{
				return null;
			}
		}

		public string[] Properties
		{
			get
			{
				return new[] {
					NodeProperties.ClipboardText.Name,
					NodeProperties_O2HandlerCore.CommandInfo.Name,
				};
			}
		}

		#endregion

		#region IDataObjectExporter メンバ

		public void Export(NodeResolver resolver, INode[] nodes, IDataObject dataObject)
		{
			ExportText(resolver, nodes, dataObject);
			ExportCmdInfo(resolver, nodes, dataObject);
		}

		/// <summary>
		/// With one node the text is appended without a line break; with several, each text ends in
		/// a line break, so A and B give A, newline, B, newline. A null text for any node returns
		/// before SetData, so no text is written at all.
		/// </summary>
		void ExportText(NodeResolver resolver, INode[] nodes, IDataObject dataObject)
		{
			StringBuilder result = new StringBuilder();
			foreach (INode i in nodes) {
				string cliptext = NodeProperties.ClipboardText.Resolve(resolver, i);
				if (cliptext == null) {
					return;
				}
				if(nodes.Length == 1){
					result.Append(cliptext);
				} else {
					result.AppendLine(cliptext);
				}
			}
			dataObject.SetData(DataFormats.UnicodeText, result.ToString(), true);
		}
		/// <summary>
		/// Collects one CmdInfo per node, index for index; the first node without one ends the
		/// method before SetData, so the array is only written when complete.
		/// </summary>
		void ExportCmdInfo(NodeResolver resolver, INode[] nodes, IDataObject dataObject)
		{
			CmdInfo[] result = new CmdInfo[nodes.Length];
			for (int i = 0; i < result.Length; i++) {
				result[i] = NodeProperties_O2HandlerCore.CommandInfo.GetValue(nodes[i]);
				if (result[i] == null) {
					return;
				}
			}
			dataObject.SetData(O2DataFromats.CmdInfoArray, result);
		}

		#endregion
	}
}
