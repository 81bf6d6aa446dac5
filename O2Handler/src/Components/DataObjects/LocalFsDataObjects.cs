/*
 * Moves local file paths between a WPF IDataObject and nodes in both directions. Import reads the
 * file list out of the data object and turns each path into a picking command. Export writes the
 * file paths of the given nodes as a file-drop list. The importer and the exporter report the same
 * Id, and the exporter declares itself for the LocalFile namespace.
 */
using System;
using System.Windows;
using FrozenLib;
using FrozenLib.IO;
using FrozenLib.Windows.Shell;
using O2Handler.LocalFileSystem;
using O2Lib;

using d = O2Lib.NodeProperties;

namespace O2Handler.Components.DataObjects
{
	[DataObjectImporter]
	[DataObjectExporter]
	public class LocalFsDataObjects : IDataObjectImporter, IDataObjectExporter
	{
		public static readonly Guid Id = new Guid("ba32c54f-6cc6-405b-be50-fec790972e66");

		#region IDataObjectImporter メンバ

		Guid IDataObjectImporter.Id
		{
			get { return Id; }
		}

		Guid[] IDataObjectImporter.LowLevelIds
		{
			// Returns a new empty array on each read.
			get { return new Guid[0]; }
		}

		Guid[] IDataObjectImporter.HighLevelIds
		{
			get { return new Guid[] { NodeIdDataObjects.Id }; }
		}

		string[] IDataObjectImporter.Formats
		{
			get { return DataObjectHelper.DataFormats_Files; }
		}
		ImportedCmdInfoSet IDataObjectImporter.Import(NodeResolver resolver
			, IDataObject dataObject)
		{
			var helper = new DataObjectHelper(dataObject);
			var files = helper.GetFiles();
			// A data object that carries no files yields null rather than an empty set.
			if (files == null || files.Length == 0)
				return null;
			// Commands keep the order of the file list, so three dropped files give three commands
			// in that same order.
			var commands = new CmdInfoPicking[files.Length];
			for (int i = 0; i < commands.Length; i++)
				commands[i] = CmdInfoPicking.Create(resolver,
					LocalFileRoot.FromFilePath(files[i]));
			return new ImportedCmdInfoSet(commands);
		}

		#endregion

		#region IDataObjectExporter メンバ

		Guid IDataObjectExporter.Id
		{
			get { return Id; }
		}

		string[] IDataObjectExporter.Namespaces
		{
			get { return new[] { "LocalFile" }; }
		}
		string[] IDataObjectExporter.Properties
		{
			get { return null; }
		}

		void IDataObjectExporter.Export(NodeResolver resolver,
			INode[] nodes, IDataObject dataObject)
		{
			var files = new string[nodes.Length];
			for (int i = 0; i < nodes.Length; i++)
			{
				var node = nodes[i] as LocalFileNodeBase;
				// One node that is not a local file node abandons the whole export, so no
				// file-drop data is set at all.
				if (node == null)
					return;
				files[i] = node.FilePath;
			}
			// The true argument lets the data object also offer the list in formats it can convert
			// to.
			dataObject.SetData(DataFormats.FileDrop, files, true);
		}

		#endregion
	}
}
