/*
 * Adapts a parameterless factory delegate to the queued, cancelable loading done by UILoaderBase,
 * and binds that adapter to folder preview UIs.
 */
using FrozenLib;
using System;

namespace O2Handler.Components
{
    public class UILoader<TValue> : UILoaderBase<TValue>
    {
        private readonly Func<TValue> create;

        public UILoader(Func<TValue> create)
        {
            if (create == null) throw new ArgumentNullException("create");
            this.create = create;
        }

        /// <summary>
        /// The EmptyType argument is not used; each query runs create with no preprocess step, so
        /// each callback gets a new value or null.
        /// </summary>
        public FrozenLib.ICancelable Query(FrozenLib.Threading.IMainThread owner, FrozenLib.EmptyType arg, O2Lib.QueryValueCallback<TValue> callback, FrozenLib.Threading.WorkLevel level)
        {
            return Query(owner, callback, level, null, create);
        }
    }

    public class FolderPreviewUILoader : UILoader<IFolderPreviewUI>, IFolderPreviewUILoader
    {
        public FolderPreviewUILoader(Func<IFolderPreviewUI> create) : base(create) { }
    }
}
