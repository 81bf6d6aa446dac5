/*
 * Converts between URL clipboard data and nodes in the Uri namespace. On import, a
 * DataObjectHelper reads the URL from the data object, and one pick is returned whose command text
 * is the URL text and whose target is the Uri node for that URL. On export, the Uri property of a
 * lone node is written back through the same helper.
 */
using System;
using O2Lib;
using static O2Lib.NodeProperties;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using FrozenLib;
using FrozenLib.Windows.Shell;
using O2Handler.Components.DataObjects;
using O2Handler.Namespaces;

namespace O2Handler.Components.DataObjects
{
    [DataObjectImporter]
    [DataObjectExporter]
    public class UriDataObjects : IDataObjectImporter, IDataObjectExporter
    {
        public static readonly Guid Id = new Guid("eedc6090-17ac-44f8-ac74-a5ec7337bcf3");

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
            get { return new[] { LocalFsDataObjects.Id, NodeIdDataObjects.Id }; }
        }

        string[] IDataObjectImporter.Formats
        {
            get { return new[] { "UniformResourceLocator", "UniformResourceLocatorW" }; }
        }

        ImportedCmdInfoSet IDataObjectImporter.Import(NodeResolver resolver, IDataObject dataObject)
        {
            var table = new DataObjectHelper(dataObject);
            var uri = table.GetUri();
            // With no readable URL this importer yields nothing, returning null rather than an
            // empty set.
            if (uri == null) return null;
            // Prefers the separately stored URL text and falls back to the parsed URI's string
            // form when there is none.
            var uriText = table.GetUriText() ?? uri.ToString();
            var nodeId = UriNs.UriToNodeId(uri);
            return new ImportedCmdInfoSet(new[]
            {
                new CmdInfoPicking(new CmdInfo(uriText, nodeId))
            });
        }
        
        Guid IDataObjectExporter.Id
        {
            get { return Id; }
        }

        string[] IDataObjectExporter.Namespaces
        {
            get { return null; }
        }

        string[] IDataObjectExporter.Properties
        {
            get { return new[] { NodeProperties.Uri.Name }; }
        }

        void IDataObjectExporter.Export(NodeResolver resolver, INode[] nodes, IDataObject dataObject)
        {
            // Only a single-node selection is exported; zero or several nodes leave the data
            // object untouched.
            if (nodes.Length != 1) return;
            var uri = NodeProperties.Uri.Resolve(resolver, nodes[0]);
            if (uri == null) return;
            var table = new DataObjectHelper(dataObject);
            table.SetUri(uri);
        }
    }
}
