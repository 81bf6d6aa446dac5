/*
 * Acts as a dictionary in which every key seems to have a value: a missing value is computed by
 * the supplied function on first request and kept in a WeakDictionary. All reads and computations
 * happen under one lock on that table.
 */
using System;
using FrozenLib.Collections;

namespace O2Lib.ObjectModel
{
    /// <summary>
    /// 必要になったときに値を計算するメソッドを用意することで
    /// あたかも全ての値が存在するかのように振る舞うディクショナリクラスです。
    /// </summary>
    public class VirtualDictionary<TKey, TValue>
        where TValue : class
    {
        public VirtualDictionary(Func<TKey, TValue> getValue)
        {
            if (getValue == null)
            {
                throw new ArgumentNullException("getValue");
            }
            this.getValue = getValue;
        }

        private readonly Func<TKey, TValue> getValue;
        private readonly WeakDictionary<TKey, TValue> table = new WeakDictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get
            {
                // Holding the lock across getValue stops two threads from both computing and
                // adding the same missing key. It also makes every other lookup wait while a slow
                // computation runs.
                lock (table)
                {
                    TValue value;
                    if (table.TryGetValue(key, out value))
                    {
                        return value;
                    }

                    value = getValue(key);
                    table.Add(key, value);
                    return value;
                }
            }
        }
    }
}
