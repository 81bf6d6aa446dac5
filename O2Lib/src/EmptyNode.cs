/*
 * Provides one shared node named "empty" under the root id, reachable only through GetInstance.
 */
namespace O2Lib
{
	public class EmptyNode : NamedNodeBase, INode
	{
		public static EmptyNode GetInstance()
		{
			return instance;
		}

		private EmptyNode()
			: base(NodeId.Root, "empty", "")
		{
		}

		private static readonly EmptyNode instance = new EmptyNode();
	}
}
