/*
 * Nodes that expose the parsed inner structure of a source node inside the Content namespace. Each
 * node id is built by ContentNs.BuildNodeId from the source id and a local id. Children are
 * created during enumeration from the ContentDataNode tree, and each child shares its parent's
 * root and source. Content nodes are marked temporary and can link to a URI that is resolved
 * against the root's URI.
 */
using System;
using System.Collections.Generic;
using O2Lib;
using System.Xml.Linq;
using FrozenLib.IO;
using O2Handler.Namespaces;

namespace O2Handler.ContentNamespace
{
    public abstract class ContentNodeBase : LinkNodeBase
    {
        readonly INode source;

        protected ContentNodeBase(NodeId parentId, INode source, NodeId localId, string name)
            :base(parentId, ContentNs.BuildNodeId(source.Id, localId), name)
        {
            this.source = source;
        }

        public INode Source { get { return source; } }

        public abstract ContentRoot Root { get; }

        /// <summary>
        /// The second sub-id of this node's id, which BuildNodeId filled with the local id given to
        /// the constructor.
        /// </summary>
        public NodeId LocalId
        {
            get { return this.Id.SubId[1]; }
        }

        protected abstract ContentDataNode GetContentDataNode();

        /// <summary>
        /// Data with null Nodes yields no children. A fresh ContentNode is built for each child on
        /// every enumeration.
        /// </summary>
        protected override IEnumerable<INode> GetSubNodesOverride()
        {
            ContentDataNode data = this.GetContentDataNode();
            if (data.Nodes != null)
            {
                bool isFile = this.Root.Uri.IsFile;

                foreach (ContentDataNode subData in data.Nodes)
                {
                    yield return new ContentNode(this, subData);
                }
            }
        }

        [NodeProperty]
        protected bool IsTemporary { get { return true; } }
    }


    public class ContentNode : ContentNodeBase
    {
        readonly ContentRoot root;
        readonly ContentDataNode data;

        internal ContentNode(ContentNodeBase parent, ContentDataNode data)
            : base(parent.Id, parent.Source, new NodeId(parent.LocalId, data.Id, null), data.Name)
        {
            if (data == null) throw new ArgumentNullException("data");

            this.data = data;
            this.root = parent.Root;
        }

        protected override ContentDataNode GetContentDataNode()
        {
            return this.data;
        }

        public override ContentRoot Root { get { return this.root; } }

        /// <summary>
        /// A node is a folder whenever its data has a child list, even an empty one; otherwise it
        /// is a plain existing node.
        /// </summary>
        public override FolderLevels FolderLevel
        {
            get
            {
                return this.GetContentDataNode().Nodes != null ?
                    FolderLevels.Folder
                     : FolderLevels.NodeExists;
            }
        }

        protected override NodeId GetLinkTarget()
        {
            ContentDataNode data = GetContentDataNode();
            if (data.LinkTarget == null) return null;
            var target = data.LinkTarget;

            if (!target.IsAbsoluteUri)
            {
                var baseUri = new Uri(this.Root.Uri.AbsoluteUri);
                target = new Uri(baseUri, target);
            }



            // Content loaded from a non-file URI gets no link to a file target. File roots, and
            // targets that are not files, pass through.
            if (!this.Root.Uri.IsFile && target.IsFile)
            {
                return null;
            }

            return global::O2Handler.Namespaces.UriNs.UriToNodeId(target);
        }


        [NodeProperty]
        public DateTime? LastModified
        {
            get { return this.GetContentDataNode().LastModified; }
        }

        [NodeProperty]
        protected string NodeLineUIText
        {
            get
            {
                ContentDataNode data = GetContentDataNode();
                // Shows the link target as written in the data, before it is resolved against the
                // root.
                return data.LinkTarget != null ? data.LinkTarget.ToString() : null;
            }
        }

        [NodeProperty]
        protected string NameSeparator
        {
            get { return GetContentDataNode().NameSeparator; }
        }
    }
}
