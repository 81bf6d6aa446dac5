/*
 * Root node of a namespace; it resolves ids below itself and can register itself as a namespace
 * module. GetNodeById rejects ids outside the namespace and passes the rest to GetNodeByIdImpl.
 * That method walks down one level at a time and hands off to any nested node that does its own
 * lookup. As a module, its namespace name is the node's Name, and a disposable node is disposed
 * when the application exits.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace O2Lib {
  public abstract class NsNodeBase : NamedNodeBase, INodeLookup, INamespaceModule {
    protected NsNodeBase(NodeId parent, NodeId id, string name)
      : base(parent, id, name) {
    }

    protected NsNodeBase(NodeId parent, string idName, string name)
      : base(parent, idName, name) {
    }

    protected NsNodeBase(NodeId parent, string name)
      : base(parent, name, name) {
    }

    /// <summary>
    /// A top-level namespace: id name and display name are both ns, directly under the root id.
    /// </summary>
    protected NsNodeBase(string ns) : this(NodeId.Root, ns) {
    }

    [Conditional("DEBUG")]
    void AssertValidNamespace() {
      var type = GetType();

      var info = type.GetField(
        "NamespaceId",
        BindingFlags.Static | BindingFlags.Public
      );
      if (info != null) {
        var id = (NodeId)info.GetValue(null);

        var msg = string.Format(
          "ID:{0}\nNamespaceId:{1}\n",
          /* ID */ Id,
          /* NamespaceId */ id
        );
      }
    }

    public override FolderLevels FolderLevel {
      get { return FolderLevels.Normal; }
    }

    public INode GetNodeById(NodeId id, DateTime time) {
      if (id == null) {
        throw new ArgumentNullException("id");
      }
      if (id.StartsWith(Id) == false) {
        return null;
      }
      // Equal depth after the prefix check means the id is this node's own.
      if (id.Depth == Id.Depth) {
        return this;
      }
      try {
        return GetNodeByIdImpl(id, time);
      } catch {
        return null;
      }
    }

    protected virtual INode GetNodeByIdImpl(NodeId id, DateTime time) {
      INode current = this;
      while (current != null && current.Id.Depth < id.Depth) {
        // A nested lookup node below this one resolves the rest of the id itself.
        if (current != this) {
          var lookup = current as INodeLookup;
          if (lookup != null) {
            return lookup.GetNodeById(id, time);
          }
        }
        var subLookup = current as ISubNodeLookup;
        if (subLookup != null) {
          current = subLookup.GetSubNodeById(id, time);
        } else {
          // Otherwise the name at the next depth is looked up. For a depth-3 id under a depth-1
          // namespace, the depth-2 name comes first, then the depth-3 name.
          var name = id.GetDepthOf(current.Id.Depth + 1).Name;
          var nameLookup = current as ISubNodeLookupByNameId;
          if (nameLookup != null) {
            current = nameLookup.GetSubNodeByName(name, time);
          } else {
            current = current.GetSubNodeByName(name, time);
          }
        }
      }

      // Null when a step finds nothing.
      return current;
    }

    string INamespaceModule.Namespace {
      get { return Name; }
    }

    INode INamespaceModule.GetNode(IApplication app) {
      var disposable = this as IDisposable;
      if (disposable != null) {
        // Disposal is tied to application exit.
        app.Exit += (a, b) => disposable.Dispose();
      }
      return this;
    }
  }
}
