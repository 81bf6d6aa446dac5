/*
 * Serves per-node image lookups that are cached by node id. Query wraps the node and size in an
 * Arg and passes it to the nested Loader, a NodePropertyLoaderBase. On a cache miss, Loader
 * resolves the node's IImageLoader through the subclass's loader property and the resolver, and
 * asks that loader for the image. Each result is sent back to the main thread. Query calls
 * main.WorkBegin first and pairs it with WorkEnd when the completing callback arrives. Subclasses
 * supply the cache dictionary and the property definition.
 */
using System;
using System.Windows;
using System.Windows.Media;
using FrozenLib;
using FrozenLib.Collections;
using FrozenLib.Threading;

namespace O2Lib.Components
{
    public abstract class NodeImageLoaderBase
    {
        private readonly Loader loader;
        protected readonly NodeResolver resolver;

        protected NodeImageLoaderBase(NodeResolver resolver)
        {
            if (resolver == null)
                throw new ArgumentNullException("resolver");
            this.resolver = resolver;
            // Loader keeps a reference to this object and calls GetCache and GetLoaderProperty
            // through it, so subclass overrides decide its behaviour.
            loader = new Loader(this);
        }

        protected abstract ICacheDictionary<NodeId, ImageSource> GetCache();
        protected abstract NodeProperties.IDef<IImageLoader> GetLoaderProperty();

        /// <summary>
        /// Sets the work level that later queries are queued at. A query that already started keeps
        /// the level it read.
        /// </summary>
        protected WorkLevel Level
        {
            get { return loader.Level; }
            set { loader.Level = value; }
        }

        public ICancelable Query(IMainThread main, INode node, Size size, Action<ImageSource> callback,
            QueryCacheOptions cacheOption = QueryCacheOptions.CacheOrLoad)
        {
            if (main == null)
                throw new ArgumentNullException("main");
            if (node == null)
                throw new ArgumentNullException("node");
            if (callback == null)
                throw new ArgumentNullException("callback");

            // Each WorkBegin is balanced by one WorkEnd, which runs only in the callback flagged
            // isCompleted. A cached value delivered as provisional therefore leaves the work open
            // until the reload finishes.
            main.WorkBegin();
            return loader.Query(new Arg(node, size), (value, isCompleted) =>
                {
                    Action invoke = () =>
                        {
                            // A result without a value still ends the work but does not call the
                            // caller's callback.
                            if (value.HasValue)
                                callback.Invoke(value.Value);
                            if (isCompleted)
                                main.WorkEnd();
                        };
                    // When already on the main thread the callback runs inline. Otherwise it is
                    // queued, which requires main to also implement IAsyncThread.
                    if (main.CanAccess)
                        invoke();
                    else ((IAsyncThread) main).QueueWorkAsync(invoke);
                },
                cacheOption);
        }

        /// <summary>
        /// Carries both inputs through the loader's single generic argument.
        /// </summary>
        private struct Arg
        {
            public readonly INode Node;
            public readonly Size Size;

            public Arg(INode node, Size size)
            {
                this.Node = node;
                this.Size = size;
            }
        }

        private class Loader : NodePropertyLoaderBase<Arg, NodeId, ImageSource>
        {
            private readonly NodeImageLoaderBase owner;

            public Loader(NodeImageLoaderBase owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Only the node id is the key, so a cached image for a node is returned whatever size
            /// is requested.
            /// </summary>
            protected override NodeId ToKey(Arg arg)
            {
                return arg.Node.Id;
            }

            protected override ICacheDictionary<NodeId, ImageSource> GetCache()
            {
                return owner.GetCache();
            }

            /// <summary>
            /// Looks up the image loader attached to the node. If there is none, it reports an
            /// explicit null image and returns null, which tells the base there is nothing to
            /// cancel.
            /// </summary>
            protected override ICancelable DoQuery(Arg arg, QueryValueCallback<ImageSource> callback, WorkLevel level)
            {
                var loader = owner.GetLoaderProperty().Resolve(owner.resolver, arg.Node);
                if (loader == null)
                {
                    callback.Invoke(new NullT<ImageSource>(null));
                    return null;
                }
                return loader.Query(arg.Size, callback, level);
            }
        }
    }
}
