/*
 * Exposes an arbitrary object as a node. Its child nodes are the property nodes followed by the
 * method nodes that the helpers build from the wrapped object. Property and method lookups also go
 * to that object through the same helpers. The single-argument constructor makes the root node
 * under RootNodeId, with no parent and no name.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace O2Lib
{
    public class ApplicationNode : NsNodeBase
    {
        public static readonly NodeId RootNodeId = NodeId.Root.CreateSubId("Application");

        private readonly object target;

        public ApplicationNode(object target)
            : this(null, RootNodeId, null, target)
        {
        }

        public ApplicationNode(NodeId parent, NodeId id, string name, object target)
            : base(parent, id, name)
        {
            // A null target is rejected because child listing, property lookup and method lookup
            // all read it.
            if (target == null)
                throw new System.ArgumentNullException("target");
            this.target = target;
        }

        public object Target
        {
            get { return this.target; }
        }

        protected override IEnumerable<INode> GetSubNodesOverride()
        {
            foreach (var node in NodePropertyHelper.GetPropertyNodes(this.Id, this.target))
            {
                yield return node;
            }
            foreach (var node in NodeMethodHelper.GetMethodNodes(this.Id, this.target))
            {
                yield return node;
            }
        }

        public override bool GetProperty(string name, out object value)
        {
            // The target's own properties win. Only when it has none by that name is the node
            // itself searched, and that is how the marked Value property is reached.
            return (NodePropertyHelper.GetProperty(this.target, name, out value) ||
                    NodePropertyHelper.GetProperty(this, name, out value));
        }

        public override INodeMethod GetMethod(NodeResolver resolver, string name, INode[][] arguments)
        {
            return NodeMethodHelper.GetMethod(resolver, this, this.target, name, arguments);
        }

        [NodeProperty]
        protected object Value
        {
            get { return this.target; }
        }
    }
}
