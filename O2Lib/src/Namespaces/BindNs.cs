/*
 * Provides the "Bind" namespace, whose node ids encode a verb node plus groups of argument nodes.
 * BindNs decodes such an id, resolves the verb and each argument through the NodeResolver at the
 * given time, and wraps them in a BindNsNode. BindNsNode forwards name, folder, parent and
 * properties to the wrapped verb node, and its id is rebuilt from that node and its arguments.
 * Binding more nodes or resolving a method merges them with the stored argument groups through
 * ListAlgorithm.Combine. BindNsModule registers the namespace for an application.
 */
using System;
using System.Linq;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Lib.Namespaces{
	public class BindNs : NsNodeBase{
		public static readonly string Namespace = "Bind";
		public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);
		
		readonly NodeResolver resolver;

		public BindNs(NodeResolver resolver) : base(Namespace){
			if(resolver == null) throw new ArgumentNullException("resolver");

			this.resolver = resolver;
		}

		protected override INode GetNodeByIdImpl(NodeId id, DateTime time){
			NodeId verbId;
			NodeId[][] argumentsId;
			// An id with no sub ids is not a bind id, and null is returned.
			if(!ToVerbAndArgumentsID(id, out verbId, out argumentsId)) return null;

			var verb = resolver.GetNodeById(verbId, time);
			var arguments = new INode[argumentsId.Length][];
			for(int i=0;i<argumentsId.Length;i++){
				arguments[i] = new INode[argumentsId[i].Length];
				for(int j=0;j<arguments[i].Length;j++) arguments[i][j] = resolver.GetNodeById(argumentsId[i][j], time);
			}

			// The resolver is passed on so the new node keeps it.
			return new BindNsNode(resolver, verb, arguments);
		}

		
		//結果配列はコピーされるのでコストはそれなり
		public static bool ToVerbAndArgumentsID(NodeId id, out NodeId verb, out NodeId[][] arguments){
			verb = null;
			arguments = null;
			
			if(id.SubId == null || id.SubId.Length == 0) return false;

			// The first sub id is the verb; each later one is a group whose own sub ids are the
			// arguments. For sub ids [v, g] with g holding [a, b], verb is v and arguments is [[a,
			// b]].
			verb = id.SubId[0];
			arguments = new NodeId[id.SubId.Length-1][];
			for(int i=0;i<arguments.Length;i++){
				var argument = id.SubId[i+1].SubId;
				arguments[i] = new NodeId[argument.Length];
				for(int j=0;j<arguments[i].Length;j++) arguments[i][j] = argument[j];
			}
			return true;
		}
		
		//引数表記変換用関数まとめて
		
		public static NodeId ToBindNodeId(INode verb, INode[][] arguments){
			var argumentsId = new NodeId[arguments.Length][];
			for(int i=0;i<argumentsId.Length;i++){
				argumentsId[i] = new NodeId[arguments[i].Length];
				for(int j=0;j<argumentsId[i].Length;j++) argumentsId[i][j] = arguments[i][j].Id;
			}

			return ToBindNodeId(verb.Id, argumentsId);
		}
		/// <summary>
		/// Encodes the layout that ToVerbAndArgumentsID decodes: the verb first, then one group per
		/// argument array, under an empty-named sub id of the Bind namespace.
		/// </summary>
		public static NodeId ToBindNodeId(NodeId verb, NodeId[][] arguments){
			if(verb == null) throw new ArgumentNullException("verb");
			var argumentsId = new NodeId[arguments.Length+1];
			argumentsId[0] = verb;
			for(int i=0;i<arguments.Length;i++){
				// A group id has no namespace or name of its own and only carries the argument
				// ids.
				argumentsId[i+1] = new NodeId(null, null, arguments[i]);
			}
			return NamespaceId.CreateSubId(String.Empty, argumentsId);
		}
	}

	public class BindNsNode : INode{
		readonly NodeId id;

		readonly INode node;
		readonly INode[][] arguments;

		readonly NodeResolver resolver;

		public BindNsNode(NodeResolver resolver, INode node, INode[][] arguments){
			this.resolver = resolver;
			// The id is computed from the wrapped node and arguments, so equal bindings produce
			// equal ids.
			this.id = BindNs.ToBindNodeId(node, arguments);
			this.node = node;
			this.arguments = arguments;
		}

		public string Name{ get{ return node.Name; } }
		public NodeId Id{ get{ return id; } }
		public FolderLevels FolderLevel{ get{ return node.FolderLevel; } }
		
		public INodeFolder GetFolder(DateTime since){
			return node.GetFolder(since);
		}
		public NodeId Parent{ get{ return node.Parent; } }

		/// <summary>
		/// Outside handlers are kept here; the wrapped node is subscribed only while at least one
		/// is attached.
		/// </summary>
		EventHandler deepNodeChanged;
		public event EventHandler DescendantChanged{
			add{
				if(value == null) return;
				// Subscribes to the wrapped node only on the first handler added.
				if(deepNodeChanged == null) node.DescendantChanged += node_DescendantChanged;
				deepNodeChanged += value;
			}
			remove{
				if(value == null) return;
				deepNodeChanged -= value;
				// Unsubscribes from the wrapped node once the last handler is removed.
				if(deepNodeChanged == null) node.DescendantChanged -= node_DescendantChanged;
			}
		}
		void node_DescendantChanged(object sender, EventArgs e){
			// Events are re-raised with this node as sender, not the wrapped node.
			deepNodeChanged(this, EventArgs.Empty);
		}
		
		public bool GetProperty(string name, out object value){
			//引数付きのメソッドは取得しない
			if(name.StartsWith("MethodLink:")){
				value = null;
				return false;
			}
			
			// Any other property name is answered by the wrapped node.
			return node.GetProperty(name, out value);
		}

		public INodeMethod GetMethod(NodeResolver resolver, string name, INode[][] arguments){
			return resolver.ResolveMethod(node, name, CombineArguments(arguments));
		}

		public INode Bind(NodeResolver resolver, INode[] nodes){
			// Builds a new node from the same wrapped node instead of changing this one, adding
			// the given nodes as one more argument group.
			return new BindNsNode(resolver, node, CombineArguments(new INode[][]{nodes}));
		}
		
		INode[][] CombineArguments(params INode[][] arguments){
			return ListAlgorithm.Combine(this.arguments, arguments).ToArray();
		}
	}

	[NamespaceModule]
	public class BindNsModule : INamespaceModule{
		public string Namespace{ get{ return BindNs.Namespace; } }

		/// <summary>
		/// The bind namespace resolves ids through the application's resolver.
		/// </summary>
		public INode GetNode(IApplication app){
			return new BindNs(app.Resolver);
		}
	}
}
