/*
 * Namespace node that serves content nodes. An id whose two sub-ids are a source id and a local id
 * is resolved by fetching or creating a cached ContentRoot for the source, then asking that root
 * for the local id. A root is created only when the source node resolves and ContentParsers can
 * parse it. ContentNsModule registers this namespace under the same name.
 */
using System;
using O2Lib;
using System.Windows;
using FrozenLib.IO;

namespace O2Handler.ContentNamespace
{
    public class ContentNs : NsNodeBase
    {
        public const string Namespace = "Content";

        public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);

        readonly NodeResolver resolver;
        readonly ContentParsers parsers;

        /// <summary>
        /// A cache keyed by source id; CreateRoot supplies missing entries, and a null root means
        /// the source could not be resolved or parsed.
        /// </summary>
        readonly VirtualCacheDictionary<NodeId, ContentRoot> table;

        internal ContentNs(NodeResolver resolver)
            : base(Namespace)
        {
            if (resolver == null) throw new ArgumentNullException("resovler");

            this.resolver = resolver;
            this.parsers = new ContentParsers();
            this.table = new VirtualCacheDictionary<NodeId, ContentRoot>(CreateRoot);
        }

        private ContentRoot CreateRoot(NodeId sourceId, DateTime time)
        {
            INode source = this.resolver.GetNodeById(sourceId, time);
            if (source != null && parsers.CanParse(source))
            {
                return new ContentRoot(this, source);
            }
            return null;
        }

        protected override INode GetNodeByIdImpl(NodeId id, DateTime time)
        {
            // Any id without exactly two sub-ids, such as the namespace id itself, resolves to
            // null here.
            if (id.SubId == null || id.SubId.Length != 2)
            {
                return null;
            }


            NodeId sourceId = id.SubId[0];
            NodeId localId = id.SubId[1];
            ContentRoot root = this.table.GetValue(sourceId, time);
            if (root == null)
            {
                return null;
            }

            return root.GetNodeByLocalId(localId);
        }


        /// <summary>
        /// Builds the id with a null local id.
        /// </summary>
        public static NodeId BuildNodeId(NodeId sourceId)
        {
            return BuildNodeId(sourceId, null);
        }

        public static NodeId BuildNodeId(NodeId sourceId, NodeId localId)
        {
            return ContentNs.NamespaceId.CreateSubId(null, sourceId, localId);
        }

        /// <summary>
        /// Parses the source on every call.
        /// </summary>
        internal ContentDataNode CreateContentData(INode source)
        {
            return this.parsers.Parse(source);
        }
    }

    [NamespaceModule]
    public class ContentNsModule : INamespaceModule
    {
        public string Namespace
        {
            get { return "Content"; }
        }


        public INode GetNode(IApplication app)
        {
            return new ContentNs(app.Resolver);
        }
    }
}
