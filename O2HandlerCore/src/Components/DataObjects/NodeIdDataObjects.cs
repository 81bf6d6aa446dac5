/*
 * Carries node ids between data objects, working in both directions. On export, the ids of the
 * nodes are written as a NodeIdXml array together with the resolver's id as a scope marker. On
 * import, the array is accepted only when that scope equals the current resolver's id. Each
 * accepted id becomes a CmdInfoPicking. Because both Namespaces and Properties are null,
 * DataObjectExporterInfo.IsSupport accepts any node for this exporter.
 */
using System;
using O2Lib;
using System.Windows;
using FrozenLib;

namespace O2Handler.Components.DataObjects
{
	[DataObjectExporter]
	[DataObjectImporter]
	public class NodeIdDataObjects : IDataObjectImporter, IDataObjectExporter
	{
		public static readonly Guid Id = new Guid("d9750123-9d1f-4fc2-95cd-6177193e0478");

		#region IDataObjectImporter
		Guid IDataObjectImporter.Id
		{
			get { return Id; }
		}
		Guid[] IDataObjectImporter.LowLevelIds
		{
			get { return new Guid[0]; }
		}
		Guid[] IDataObjectImporter.HighLevelIds
		{
			get { return new Guid[0]; }
		}
		string[] IDataObjectImporter.Formats
		{
			get { return new string[] { O2DataFromats.NodeIdArray }; }
		}
		ImportedCmdInfoSet IDataObjectImporter.Import(NodeResolver resolver, IDataObject source)
		{
			// A null result, whether from a wrong scope, a missing array or a read failure, makes
			// Import return null rather than an empty set.
			NodeId[] ids = GetData(resolver, source);
			if (ids == null)
			{
				return null;
			}
			CmdInfoPicking[] items = new CmdInfoPicking[ids.Length];
			for (int i = 0; i < items.Length; i++)
			{
				// CmdInfoPicking.Create throws if an id no longer resolves to a node or cannot be
				// registered, which aborts the whole import.
				items[i] = CmdInfoPicking.Create(resolver, ids[i]);
			}
			return new ImportedCmdInfoSet(items);
		}
		public static NodeId[] GetData(NodeResolver resolver, IDataObject source)
		{
			try
			{
				string scope = (string)source.GetData(O2DataFromats.NodeIdScope);
				// Ids written under a different resolver's scope are ignored, since they may not
				// name the same nodes here.
				if (scope == null || scope != resolver.Id)
				{
					return null;
				}
				NodeIdXml[] xmls = source.GetData(O2DataFromats.NodeIdArray) as NodeIdXml[];
				if (xmls == null)
				{
					return null;
				}
				NodeId[] ids = new NodeId[xmls.Length];
				for (int i = 0; i < ids.Length; i++)
				{
					ids[i] = xmls[i].ToNodeId();
				}
				return ids;
			}
			catch (Exception ex)
			{
				// Any failure while reading or converting is logged, and the method returns null.
				Logger.Warning(ex);
				return null;
			}
		}
		#endregion

		Guid IDataObjectExporter.Id
		{
			get { return Id; }
		}
		#region IDataObjectExporter メンバ

		string[] IDataObjectExporter.Namespaces
		{
			get { return null; }
		}

		string[] IDataObjectExporter.Properties
		{
			get { return null; }
		}

		void IDataObjectExporter.Export(NodeResolver resolver, INode[] nodes, IDataObject dataObject)
		{
			NodeIdXml[] ids = new NodeIdXml[nodes.Length];
			for (int i = 0; i < ids.Length; i++)
			{
				// A single temporary node stops the export before SetData, so nothing is written
				// for the whole selection.
				if (NodeProperties.IsTemporary.GetValue(nodes[i]))
				{
					return;
				}
				ids[i] = nodes[i].Id.ToXml();
			}
			dataObject.SetData(O2DataFromats.NodeIdArray, ids);
			dataObject.SetData(O2DataFromats.NodeIdScope, resolver.Id);
		}
		#endregion
	}
}
