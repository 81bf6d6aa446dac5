/*
 * Represents one named group of node methods on a target as a child node; opening it resolves the
 * group against the given resolver and arguments.
 */
namespace O2Lib
{
	public class NodeMethodNode : NamedNodeBase, INode
	{
		readonly NodeMethodDefs defs;
		readonly object target;

		internal NodeMethodNode(NodeId parent, NodeMethodDefs defs, object target) : base(parent, defs.Name)
		{
			this.defs = defs;
			this.target = target;
		}

		[NodeMethod(NodeMethodModes.MethodFactory)]
		public INodeMethod Open(NodeResolver resolver, INode[][] arguments)
		{
			return defs.GetMethod(resolver, this, target, arguments);
		}
	}
}
