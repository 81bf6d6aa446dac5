/*
 * Gives nodes their default behaviour: properties and methods come through helper lookups, binding
 * returns null, and sub nodes are served from a cached folder. GetFolderOverride builds the
 * folder, and FolderCache holds it weakly together with its load time. The folder is reused while
 * callers ask for data no newer than that time. RaiseDescendantChangedEvent drops the cache so the
 * next GetFolder rebuilds it. One static lock is shared by all nodes.
 */
using System;
using System.Collections.Generic;
using FrozenLib;

namespace O2Lib {
  public class NodeBase {
    static readonly object lockKey = new object();

    class FolderCache {
      readonly NodeBase owner;
      WeakReferenceT<INodeFolder> cache = new WeakReferenceT<INodeFolder>(null);
      DateTime loaded = DateTime.MinValue;

      public FolderCache(NodeBase owner) {
        this.owner = owner;
      }

      public INodeFolder GetValue(DateTime since) {
        lock (this) {
          INodeFolder result;
          result = cache == null ? null : cache.Target;

          // Reuse needs three things: either a live cached folder or a null remembered from the
          // last load, a request no newer than the load time, and the owner's approval. For
          // example, with a load at T, a request since T-1 reuses it and a request since T+1
          // reloads. The weak reference starts out empty, so a first request after MinValue always
          // loads.
          if ((cache == null || result != null) && since <= loaded && owner.FolderCacheIsAlive(result, loaded)) {
            return result;
          }

          // The override reports through since when its data was taken, and that becomes the new
          // load time.
          result = owner.GetFolderOverride(ref since);
          loaded = since;
          if (result == null) {
            cache = null;
          } else {
            cache = cache ?? new WeakReferenceT<INodeFolder>(null);
            cache.Target = result;
          }
          return result;
        }
      }
    }

    FolderCache folderCache;

    public virtual bool GetProperty(string name, out Object value) {
      return NodePropertyHelper.GetProperty(this, name, out value);
    }

    public virtual INodeMethod GetMethod(NodeResolver resolver, string name, INode[][] arguments) {
      return NodeMethodHelper.GetMethod(resolver, this as INode, this, name, arguments);
    }

    public virtual INode Bind(NodeResolver resolver, INode[] nodes) {
      return null;
    }

    public virtual INodeFolder GetFolder(DateTime since) {
      try {
        FolderCache cache;
        lock (lockKey) {
          // Created lazily under the shared lock so concurrent callers get the same cache; each
          // cache then locks itself.
          cache = (folderCache = folderCache ?? new FolderCache(this));
        }
        return cache.GetValue(since);
      } catch (Exception e) {
        Logger.Error(e);
        return null;
      }
    }

    protected virtual bool FolderCacheIsAlive(INodeFolder folder, DateTime loaded) {
      return true;
    }

    protected virtual INodeFolder GetFolderOverride(ref DateTime time) {
      // The data is stamped with the current UTC time, so a later request with a newer since
      // reloads it.
      time = DateTime.UtcNow;
      return new NodeFolder(GetSubNodesOverride());
    }

    protected virtual IEnumerable<INode> GetSubNodesOverride() {
      yield break;
    }

    EventHandler descendantChanged;
    public event EventHandler DescendantChanged {
      add {
        // Subscriptions are silently ignored unless the subclass supports this event.
        if (value == null || IsDescendantChangedSupported == false) {
          return;
        }
        lock (lockKey) {
          // The first subscriber starts the watcher; the last removal below stops it.
          if (descendantChanged == null) {
            BeginDescendantWatcher();
          }
          descendantChanged += value;
        }
      }
      remove {
        if (value == null || IsDescendantChangedSupported == false) {
          return;
        }
        lock (lockKey) {
          descendantChanged -= value;
          if (descendantChanged == null) {
            EndDescendantWatcher();
          }
        }
      }
    }

    public void RaiseDescendantChangedEvent(bool isNear) {
      EventHandler target;
      lock (lockKey) {
        // Dropping the cache forces the next GetFolder to rebuild. Handlers are called outside the
        // lock.
        folderCache = null;
        target = descendantChanged;
      }
      OnDescendantChanged(isNear);
      if (target != null) {
        target(this, EventArgs.Empty);
      }
    }

    protected virtual bool IsDescendantChangedSupported {
      get { return false; }
    }

    protected virtual void BeginDescendantWatcher() {
    }

    protected virtual void EndDescendantWatcher() {
    }

    protected virtual void OnDescendantChanged(bool isNear) {
    }
  }
}
