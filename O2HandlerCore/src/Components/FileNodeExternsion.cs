/*
 * Adds link-level, link-target and command-picking properties to LocalFile nodes, computing each
 * from the node's file path through FileExtensions. A node without a file path gets null for every
 * one of these properties.
 */
using System;
using FrozenLib.IO;
using O2Lib;
using O2Handler.Components;
using FrozenLib.Framework.ExtensionModule;

namespace O2Handler.Components
{
    [NodePropertyExtension]
    [NodeExtensionNamespace("LocalFile")]
    public class FileNodeExternsion
        : NodeExtensionBase
        , INodePropertyExtension
    {
        readonly FileExtensions extensions = new FileExtensions();

        public Guid Id { get { return new Guid("ab84470a-1b6f-4ba3-b52d-79f79da69442"); } }

        [ExtendedNodeProperty]
        public LinkLevels? GetLinkLevel(INode node)
        {
            LocalPath filePath = ToFilePath(node);
            // Returns Content only when a matching module's info declares HasLink; otherwise
            // returns null.
            if (filePath != null && extensions.HasLink(filePath))
                return LinkLevels.Content;
            return null;
        }

        [ExtendedNodeProperty]
        public NodeId GetLinkTarget(INode node)
        {
            LocalPath filePath = ToFilePath(node);
            if (filePath == null) return null;
            return extensions.GetLink(filePath);
        }

        [ExtendedNodeProperty]
        public CmdInfoPicking GetCommandInfoPicking(INode node)
        {
            LocalPath filePath = ToFilePath(node);
            if (filePath == null) return null;
            CmdInfoPick cmd = extensions.GetCommand(filePath);
            if (cmd == null) return null;

            // Fills gaps in the module's pick in place. A missing name becomes the file name
            // without its extension (report.o2cmd gives report), and a missing link target becomes
            // this node.
            if (cmd.Name == null)
            {
                cmd.Name = LocalPath.Parse((string)filePath).NameWithoutExtension;
            }

            if (cmd.LinkTarget == null)
            {
                cmd.LinkTarget = node.Id;
            }

            // Adds a second pick that stands for the file node itself under a fixed label; the
            // module's pick stays first in the array.
            var fileCmd = new CmdInfoPick(new CmdInfo(node.Name, node.Id), "ファイル");
            return new CmdInfoPicking(new CmdInfoPick[] { cmd, fileCmd });
        }

        private LocalPath ToFilePath(INode node)
        {
            return NodeProperties.FilePath.GetValue(node);
        }
    }
}
