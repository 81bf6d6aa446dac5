/*
 * Provides the InputBind namespace, which wraps a node so that text typed under it is bound as
 * that node's argument. A wrapped node's id is a nameless child of the namespace id that carries
 * the original id as its only sub id. ToBindNodeId and FromBindNodeId convert between the two, and
 * GetNodeByIdImpl uses them to rebuild the wrapper from an id. InputBindNsNode answers name
 * lookups by binding the typed text and returning a link to the bound node.
 */
using System;
using FrozenLib.Collections;
using O2Lib;

namespace O2Lib.Namespaces {
  public class InputBindNs : NsNodeBase {
    public static readonly string Namespace = "InputBind";
    public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId(Namespace);

    readonly NodeResolver resolver;

    public InputBindNs(NodeResolver resolver)
      : base(Namespace) {
      if (resolver == null) {
        throw new ArgumentNullException("resolver");
      }
      this.resolver = resolver;
    }

    public static NodeId ToBindNodeId(NodeId id) {
      // Example: wrapping id X gives an id under InputBind whose SubId[0] is X.
      return NamespaceId.CreateSubId(null, new[] { id });
    }

    public static NodeId FromBindNodeId(NodeId id) {
      // An id without a sub id is not a bind id, so null is returned.
      if (id.SubId == null || id.SubId.Length == 0) {
        return null;
      }
      return id.SubId[0];
    }

    protected override INode GetNodeByIdImpl(NodeId id, DateTime time) {
      var node = resolver.GetNodeById(FromBindNodeId(id), time);
      if (node == null) {
        return null;
      }
      return new InputBindNsNode(resolver, node);
    }

    public override INode Bind(NodeResolver resolver, INode[] nodes) {
      // Only a single node can be wrapped; any other count gives null.
      if (nodes.Length != 1) {
        return null;
      }
      return new InputBindNsNode(resolver, nodes[0]);
    }
  }

  public class InputBindNsNode : NamedNodeBase, ISubNodeLookupByName, ISubNodeLookupByNameId {
    readonly NodeResolver resolver;
    readonly INode node;

    public InputBindNsNode(NodeResolver resolver, INode node)
      : base(null, InputBindNs.ToBindNodeId(node.Id), node.Name) {
      if (resolver == null) {
        throw new ArgumentNullException("resolver");
      }
      this.resolver = resolver;
      this.node = node;
    }

    public override FolderLevels FolderLevel {
      get {
        return FolderLevels.Normal;
      }
    }

    INode ISubNodeLookupByNameId.GetSubNodeByName(string name, DateTime time) {
      // An empty name stands for no input: the node is bound with no arguments, or returned
      // unchanged if it does not support that.
      if (name == string.Empty) {
        return node.Bind(resolver, new INode[0]) ?? node;
      }

      // The typed text becomes an InputTextNsNode argument. The returned link lives under this
      // node and shows "Name < text".
      var inputTextNode = resolver.Bind(node, new INode[] { new InputTextNsNode(name) }, true);
      return new LinkNode(Id, name, string.Format("{0} < {1}", Name, name), inputTextNode.Id);
    }

    protected override INodeFolder GetFolderOverride(ref DateTime time) {
      // Using MaxValue as the load time makes NodeBase's cache treat this empty folder as current
      // for any later request.
      time = DateTime.MaxValue;
      return new NodeFolder(EmptyList<INode>.Default);
    }

    public override NodeId Parent {
      get { return node.Parent; }
    }

    [NodeProperty]
    public NodeId GeneralizedNodeId {
      get {
        // Prefers the wrapped node's own generalized id and falls back to its id.
        var id = NodeProperties.GeneralizedNodeId.GetValue(node);
        if (id != null) {
          return id;
        }
        return node.Id;
      }
    }

    [NodeProperty]
    public string LocationFullName {
      get {
        var name = NodeProperties.LocationFullName.Resolve(resolver, node);
        return string.Format("引数入力：{0}", name);
      }
    }

    [NodeProperty]
    public bool IsInputContext {
      get { return true; }
    }
  }
  
  [NamespaceModule]
  public class InputBindNsModule : INamespaceModule {
    public string Namespace {
      get { return InputBindNs.Namespace; }
    }

    public INode GetNode(IApplication app) {
      return new InputBindNs(app.Resolver);
    }
  }
}
