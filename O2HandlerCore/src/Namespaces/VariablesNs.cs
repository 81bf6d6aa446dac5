/*
 * Builds the Variables namespace: a link back to the root, fixed application variables, and two
 * folders whose children are read live from the environment variables and the system's special
 * folders. Every variable becomes a StaticNode that carries its value and a "name = value"
 * clipboard text, plus a link to a local-file node when the value is an existing path. VariablesNs
 * builds its list once in the constructor, while the Env and Folders nodes rebuild their children
 * on each enumeration.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.InteropServices;
using O2Lib;
using FrozenLib.IO;
using O2Handler.LocalFileSystem;
using System.Collections;

namespace O2Handler.Namespaces
{
    public abstract class VariableFolderBase : NsNodeBase
    {
        protected VariableFolderBase(NodeId parent, NodeId id, string name)
            : base(parent, id, name)
        {
        }

        /// <summary>
        /// For example, name TEMP and value C:\Tmp give the clipboard text TEMP = C:\Tmp, and, if
        /// that path exists, a link target to its local-file node.
        /// </summary>
        protected INode ToVariableNode(string name, string value)
        {
            var clipText = string.Format("{0} = {1}", name, value);
            var node = new StaticNode(this.Id, null, name);
            node.SetProperty(NodeProperties.Value, value);
            node.SetProperty(NodeProperties.ClipboardText, clipText);

            var filePath = LocalPath.TryParse(value);
            if (filePath != null && filePath.IsExists)
            {
                node.SetProperty(NodeProperties.LinkTarget, LocalFileRoot.FromFilePath(filePath));
            }

            node.SetProperty(NodeProperties.NodeLineUIText, value);
            return node;
        }
    }

    [NamespaceModule]
    public class VariablesNs : VariableFolderBase
    {
        public const string Namespace = "Variables";

        public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);
        List<INode> nodes = new List<INode>();
        public VariablesNs()
            : base(NodeId.Root, null, Namespace)
        {
            // An unnamed entry that links back to the root node, placed first in the list.
            this.AddLink(string.Empty, NodeId.Root);
            this.nodes.Add(new EnviromentVariablesNode(this.Id));
            this.nodes.Add(new SpecialFoldersNode(this.Id));

            var exePath = LocalPath.ApplicationDirectory;
            this.AddVariable("UserName", Environment.UserName);
            this.AddVariable("O2UserFolder", (string)LocalPath.UserDirectory);
            this.AddVariable("O2ExeFolder", (string)exePath);
            this.AddVariable("O2ResourceFolder", (string)exePath["res"]);
            this.AddVariable("O2Root", (string)exePath.Root);

            // The pointer size in bits, which is 32 in a 32-bit process and 64 in a 64-bit one.
            this.AddVariable("Architecture", "x86-" + (Marshal.SizeOf(typeof(IntPtr)) * 8));
        }

        public void AddLink(string name, NodeId target)
        {
            this.nodes.Add(new LinkNode(this.Id, name, target));
        }

        /// <summary>
        /// Appends after the entries added in the constructor, so children keep the order in which
        /// they were added.
        /// </summary>
        public void AddVariable(string name, string value)
        {
            this.nodes.Add(this.ToVariableNode(name, value));
        }

        protected override IEnumerable<INode> GetSubNodesOverride()
        {
            return this.nodes;
        }
    }

    public class EnviromentVariablesNode : VariableFolderBase, ISubNodeLookupByName
    {
        public EnviromentVariablesNode(NodeId parent)
            : base(parent, null, "Env")
        {
        }

        protected override IEnumerable<INode> GetSubNodesOverride()
        {
            foreach (DictionaryEntry pair in Environment.GetEnvironmentVariables())
            {
                // Reads the whole environment table again on each enumeration.
                yield return this.ToVariableNode((string)pair.Key, (string)pair.Value);
            }
        }

        INode ISubNodeLookupByNameId.GetSubNodeByName(string name, DateTime time)
        {
            string originalName = name;

            // Accepts names wrapped in percent signs, so %PATH% is looked up as PATH; a name that
            // is just one percent sign is not stripped.
            bool isVarName = name.StartsWith("%") && name.EndsWith("%") && !(name.Length < 2);
            if (isVarName)
            {
                name = name.Substring(1, name.Length - 2);
            }


            string value = Environment.GetEnvironmentVariable(name);
            if (value == null)
            {
                // An unknown %NAME% still yields a node, whose value is the original text with its
                // percent signs, while an unknown bare name yields null.
                if (isVarName)
                {
                    value = originalName;
                }
                else
                {
                    return null;
                }
            }

            // The node is named with the stripped name.
            return ToVariableNode(name, value);
        }
    }

    public class SpecialFoldersNode : VariableFolderBase
    {
        public SpecialFoldersNode(NodeId parent)
            : base(parent, null, "Folders")
        {
        }

        protected override IEnumerable<INode> GetSubNodesOverride()
        {
            foreach (Environment.SpecialFolder folder in Enum.GetValues(typeof(Environment.SpecialFolder)))
            {
                // Uses the enum member name as the node name and the path GetFolderPath returns
                // for it as the value.
                yield return ToVariableNode(folder.ToString(), Environment.GetFolderPath(folder));
            }
        }
    }
}
