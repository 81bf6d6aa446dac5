/*
 * Moves shell item lists between clipboard data and nodes, using the shell's ID-list clipboard
 * format. Import reads the CIDA block, joins the parent folder list with each item's relative
 * list, and turns each result into a ShellNs node pick. Export converts every node to an item
 * list, taken from an ItemIdList property or else from a file path, and writes the packed block
 * back as a stream.
 */
using System;
using O2Lib;
using static O2Lib.NodeProperties;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using O2Handler.Components.DataObjects;
using System.IO;
using FrozenLib.Windows.Shell;
namespace O2Handler.ShellNamespace
{
    [DataObjectExporter]
    [DataObjectImporter]
    public class ShellNsDataObjects : IDataObjectImporter, IDataObjectExporter
    {
        public static readonly Guid Id = new Guid("0a124af9-a777-465c-b7d6-2a3a2f2eb4d5");

        private const string DataFormats_ShellIdList = "Shell IDList Array";

        Guid IDataObjectImporter.Id
        {
            get { return Id; }
        }

        Guid[] IDataObjectImporter.LowLevelIds
        {
            get { return new Guid[] { }; }
        }

        Guid[] IDataObjectImporter.HighLevelIds
        {
            get 
            {
                return new[] {
                    NodeIdDataObjects.Id,
                    LocalFsDataObjects.Id
                };
            }
        }

        string[] IDataObjectImporter.Formats
        {
            get { return new[] { DataFormats_ShellIdList }; }
        }

        ImportedCmdInfoSet IDataObjectImporter.Import(NodeResolver resolver, IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent(DataFormats_ShellIdList)) return null;
            // Gives way to file-drop data: when both formats are present, this importer returns
            // nothing.
            if (dataObject.GetDataPresent(DataFormats.FileDrop)) return null; // turn-off

            ItemIdList desktopFolder;
            // FromCIDA returns the item lists and, through the out parameter, the parent folder
            // they are relative to.
            ItemIdList[] itemIdLists = ItemIdList.FromCIDA((MemoryStream)dataObject.GetData(DataFormats_ShellIdList), out desktopFolder);
            CmdInfoPicking[] cmdInfos = new CmdInfoPicking[itemIdLists.Length];
            for (int i = 0; i < cmdInfos.Length; i++)
            {
                cmdInfos[i] = CmdInfoPicking.Create(resolver,  ShellNs.ToNodeId(desktopFolder / itemIdLists[i]));
            }
            return new ImportedCmdInfoSet(cmdInfos);
        }

        Guid IDataObjectExporter.Id
        {
            get { return Id; }
        }

        string[] IDataObjectExporter.Namespaces
        {
            get { return new[] { "ShellNamespace", "LocalFile" }; }
        }

        string[] IDataObjectExporter.Properties
        {
            get { return null; }
        }

        void IDataObjectExporter.Export(NodeResolver resolver, INode[] nodes, IDataObject dataObject)
        {
            var list = new ItemIdList[nodes.Length];
            for (int i = 0; i < list.Length; i++)
            {
                list[i] = ToItemIdList(nodes[i]);
                // A single node without an item list abandons the whole export, so nothing partial
                // is written.
                if (list[i] == null) return; 
            }
            var data = ItemIdList.ToCIDA(list);
            // Packing can also fail, which again leaves the data object unchanged.
            if (data == null) return;
            dataObject.SetData(DataFormats_ShellIdList, new MemoryStream(data));
        }

        private static ItemIdList ToItemIdList(INode node)
        {
            ItemIdList result;
            // A stored ItemIdList property takes priority and a local file path is the fallback; a
            // node with neither yields null.
            if (NodeProperties_O2Handler.ItemIdList.TryGetValue(node, out result))
                return result;
            FrozenLib.IO.LocalPath filePath;
            if (O2Lib.NodeProperties.FilePath.TryGetValue(node, out filePath))
                return ItemIdList.FromFilePath(filePath);

            return null;
        }
    }
}
