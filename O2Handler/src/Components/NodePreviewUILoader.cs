/*
 * Loads node preview UIs through UILoaderBase and passes the size requested by each query to the
 * factory delegate.
 */
using FrozenLib;
using FrozenLib.Threading;
using System;

namespace O2Handler.Components
{
    public class NodePreviewUILoader : UILoaderBase<INodePreviewUI>, INodePreviewUILoader
    {
        private readonly Func<NodePreviewUISize, INodePreviewUI> create;

        public NodePreviewUILoader(Func<NodePreviewUISize, INodePreviewUI> create)
        {
            if (create == null) throw new ArgumentNullException("create");
            this.create = create;
        }

        public ICancelable Query(IMainThread owner, NodePreviewUISize arg, O2Lib.QueryValueCallback<INodePreviewUI> callback, WorkLevel level)
        {
            if (arg == null) throw new ArgumentNullException("arg");
            // The closure captures arg, so the deferred create runs with the size given at query
            // time. A null size throws before any work is queued.
            return Query(owner, callback, level, null, () => create(arg));
        }

    }
}
