/*
 * Memoizes values from a factory per key, holding each value through a weak reference along with
 * the time it was made. GetValue takes the table lock only to find or add an entry, then locks
 * that entry while it checks and computes. The factory therefore never runs under the table lock,
 * and callers asking for the same key wait on one computation. A value is recomputed when it has
 * been collected or is older than the time the caller passes. On a miss, dead entries are pruned
 * if a gen-0 collection has happened since the last pruning.
 */
using System;
using System.Collections.Generic;
using FrozenLib;

namespace O2Lib
{
    public class VirtualCacheDictionary<TKey, TValue>
        where TValue : class
    {
        class ItemType
        {
            DateTime created;
            /// <summary>
            /// Starts as an empty weak reference, so a new entry asked for with time MinValue fails
            /// TryGetValue and triggers its first computation.
            /// </summary>
            WeakReferenceT<TValue> valueRef = new WeakReferenceT<TValue>(default(TValue));

            public void SetValue(DateTime time, TValue value)
            {
                this.created = time;
                if (value == null)
                {
                    this.valueRef = null;
                }
                else
                {
                    this.valueRef = new WeakReferenceT<TValue>(value);
                }
            }

            /// <summary>
            /// An entry is stale when created is earlier than the requested time: one made at T
            /// serves requests for T or earlier and is recomputed for anything later. A stored null
            /// result counts as a valid hit.
            /// </summary>
            public bool TryGetValue(DateTime time, out TValue value)
            {
                value = default(TValue);
                if (this.created < time) return false;
                if (this.valueRef == null) return true;

                value = this.valueRef.Target;
                return value != null;
            }

            // An entry whose first value is still being built has no created time yet and is kept.
            public Boolean IsAlive { get { return this.created == default(DateTime) || (this.valueRef != null && this.valueRef.IsAlive); } }
        }

        private readonly Dictionary<TKey, ItemType> table = new Dictionary<TKey, ItemType>();
        /// <summary>
        /// Gen-0 collection count seen at the last Clean; a change means weak references may have
        /// died since.
        /// </summary>
        private Int32 collectionCount;

        readonly Func<TKey, DateTime, TValue> getValue;

        public VirtualCacheDictionary(Func<TKey, DateTime, TValue> getValue)
        {
            if (getValue == null) throw new ArgumentNullException("value");
            this.getValue = getValue;
        }

        public TValue GetValue(TKey key)
        {
            // MinValue accepts any entry whose value is still alive, however old it is.
            return this.GetValue(key, DateTime.MinValue);
        }
        public TValue GetValue(TKey key, DateTime time)
        {
            ItemType item;
            lock (this.table)
            {
                if (!this.table.TryGetValue(key, out item))
                {
                    var collectionCount = GC.CollectionCount(0);
                    if (this.collectionCount != collectionCount)
                    {
                        this.Clean();
                        this.collectionCount = collectionCount;
                    }

                    item = new ItemType();
                    this.table.Add(key, item);
                }
            }

            lock (item)
            {
                TValue value;
                if (!item.TryGetValue(time, out value))
                {
                    // The timestamp is taken before the factory runs, is passed to the factory,
                    // and is stored with the result.
                    var newTime = DateTime.UtcNow;
                    value = this.getValue(key, newTime);
                    item.SetValue(newTime, value);
                }
                return value;
            }
        }

        /// <summary>
        /// Keys are gathered first because a Dictionary cannot be changed while it is being
        /// enumerated. An entry holding a cached null counts as dead once set, so it is removed
        /// here.
        /// </summary>
        private void Clean()
        {
            var removeKey = new List<TKey>();

            foreach (var i in this.table)
            {
                if (!i.Value.IsAlive) removeKey.Add(i.Key);
            }

            foreach (var i in removeKey)
            {
                this.table.Remove(i);
            }
        }
    }
}
