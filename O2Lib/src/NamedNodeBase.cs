/*
 * Base for nodes whose id, display name and parent id are fixed at construction.
 */
using System;

namespace O2Lib {
  public class NamedNodeBase : NodeBase, INode {
    readonly NodeId id;
    readonly string name;
    readonly NodeId parentID;

    /// <summary>
    /// Fills in missing pieces: the parent comes from id.Parent, the id from
    /// parentId.CreateSubId(name), and the name from id.Name. For example, (null, id, null) takes
    /// both parent and name from id. If id and parent are both null, it throws.
    /// </summary>
    protected NamedNodeBase(NodeId parentId, NodeId id, string name) {
      if (parentId == null && id != null) {
        parentId = id.Parent;
      }
      if (id == null) {
        if (parentId == null) {
          throw new ArgumentNullException("id");
        }
        id = parentId.CreateSubId(name);
      }
      if (name == null) {
        if (id != null) {
          name = id.Name;
        } else {
          throw new ArgumentNullException("name");
        }
      }
      this.parentID = parentId;
      this.id = id;
      this.name = name;
    }

    /// <summary>
    /// parentId must not be null here, because the sub id is built before the main constructor
    /// runs.
    /// </summary>
    protected NamedNodeBase(NodeId parentId, string idName, string name)
      : this(parentId, parentId.CreateSubId(idName), name) {
    }

    protected NamedNodeBase(NodeId parentId, string name)
      : this(parentId, name, name) {
    }

    public NodeId Id {
      get { return id; }
    }

    public string Name {
      get { return name; }
    }

    public virtual FolderLevels FolderLevel {
      get { return FolderLevels.None; }
    }

    public virtual NodeId Parent {
      get { return parentID; }
    }
  }
}
