/*
 * Runs cache-then-load lookups for keyed node properties. Query turns the argument into a key and,
 * unless the option is LoadOnly, checks the cache under a lock on the cache object. On a hit with
 * CacheOrLoad the callback completes at once and Query returns null. Any other option sends the
 * cached value as provisional and reloads it at WorkLevel.Low. The reload runs on the thread pool
 * through DoQuery, and a value that has HasValue is added to the cache before the completing
 * callback.
 */
using System;
using FrozenLib;
using FrozenLib.Collections;
using FrozenLib.Threading;

namespace O2Lib.Components
{
    public abstract class NodePropertyLoaderBase<TArg, TKey, TValue>
    {
        /// <summary>
        /// Default work level for queries; each query reads it once when it starts.
        /// </summary>
        private WorkLevel level;

        protected NodePropertyLoaderBase()
        {
        }

        public WorkLevel Level
        {
            get { return level; }
            set { level = value; }
        }

        protected abstract ICacheDictionary<TKey, TValue> GetCache();
        protected abstract TKey ToKey(TArg arg);
        protected abstract ICancelable DoQuery(TArg arg, QueryValueCallback<TValue> callback, WorkLevel level);

        public ICancelable Query(TArg arg, QueryProeprtyCallback<TValue> callback, QueryCacheOptions cacheOption)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            var key = ToKey(arg);
            // A local copy, so lowering the level for a refresh after a cache hit does not change
            // the shared setting.
            var level = this.level;

            if (cacheOption != QueryCacheOptions.LoadOnly)
            {
                var cache = GetCache();
                TValue value;
                bool find;
                // The cache object itself is the lock, here and when adding at load time, so
                // lookups and adds from pool threads do not overlap.
                lock (cache)
                {
                    find = cache.TryGetValue(key, out value);
                }
                if (find)
                {
                    // Any option other than CacheOrLoad reaches here only as a refresh: the cached
                    // value goes out with isCompleted false, and loading continues.
                    var isCompleted = cacheOption == QueryCacheOptions.CacheOrLoad;
                    callback.Invoke(value, isCompleted);
                    // A full cache hit returns no cancel handle; callers get null.
                    if (isCompleted)
                        return null;
                    else level = WorkLevel.Low;
                }
            }

            var cancel = new Cancelable();
            ThreadPoolInvoker.GetInstance().QueueWorkAsync(() =>
                {
                    // Cancelling before the work item runs still sends a completing callback, so
                    // callers waiting on isCompleted are released.
                    if (cancel.IsCanceled)
                        callback.Invoke(NullT<TValue>.Null, true);
                    else
                    {
                        var query = DoQuery(arg, value =>
                            {
                                if (value.HasValue)
                                {
                                    var cache = GetCache();
                                    lock (cache)
                                        cache.Add(key, value.Value);
                                }
                                callback.Invoke(value, true);
                            }, level);
                        // Cancelling the returned handle after this point also cancels the inner
                        // query from DoQuery.
                        if (query != null)
                            cancel.AddCallback(query.Cancel);
                    }
                }, level);
            return cancel;
        }

        protected struct Entry
        {
            public readonly DateTime Loaded;
            public readonly TValue Value;
        }

        protected delegate void QueryPropertyCallback(TValue value);
    }
}
