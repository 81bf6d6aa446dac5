// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;

namespace FrozenLib.Collections
{
	/// <summary>
	/// Holds its values weakly: an entry is gone once the garbage collector takes its value. A
	/// null value is kept as a real entry. Not thread safe: callers lock the dictionary.
	/// </summary>
	public class WeakDictionary<TKey, TValue> : ICacheDictionary<TKey, TValue> where TValue : class
	{
		private readonly Dictionary<TKey, WeakReference> table = new Dictionary<TKey, WeakReference>();
		private int addCount;

		/// <summary>
		/// Stores or replaces the value under key.
		/// </summary>
		public virtual void Add(TKey key, TValue value)
		{
			table[key] = value == null ? null : new WeakReference(value);
			// Dead entries are swept now and then, so a long-lived dictionary does not keep growing.
			if (++addCount >= 64 && addCount >= table.Count)
			{
				addCount = 0;
				Sweep();
			}
		}

		public virtual bool TryGetValue(TKey key, out TValue value)
		{
			value = null;
			WeakReference reference;
			if (!table.TryGetValue(key, out reference)) return false;
			if (reference == null) return true;
			value = reference.Target as TValue;
			if (value != null) return true;
			table.Remove(key);
			return false;
		}

		protected void Remove(TKey key)
		{
			table.Remove(key);
		}

		private void Sweep()
		{
			var dead = new List<TKey>();
			foreach (var pair in table)
			{
				if (pair.Value != null && !pair.Value.IsAlive) dead.Add(pair.Key);
			}
			foreach (var key in dead)
			{
				table.Remove(key);
			}
		}
	}

	/// <summary>
	/// The weak cache of the older loaders: only the NullCacheCount most recently added null
	/// values are remembered, older null entries are forgotten.
	/// </summary>
	public class WeakDictionaryOld<TKey, TValue> : WeakDictionary<TKey, TValue> where TValue : class
	{
		private readonly LinkedList<TKey> nullKeys = new LinkedList<TKey>();
		private readonly Dictionary<TKey, LinkedListNode<TKey>> nullNodes = new Dictionary<TKey, LinkedListNode<TKey>>();
		private int nullCacheCount = 256;

		public int NullCacheCount
		{
			get { return nullCacheCount; }
			set
			{
				if (value < 0) throw new ArgumentOutOfRangeException("value");
				nullCacheCount = value;
				TrimNulls();
			}
		}

		public override void Add(TKey key, TValue value)
		{
			LinkedListNode<TKey> node;
			if (nullNodes.TryGetValue(key, out node))
			{
				nullKeys.Remove(node);
				nullNodes.Remove(key);
			}
			base.Add(key, value);
			if (value == null)
			{
				nullNodes.Add(key, nullKeys.AddFirst(key));
				TrimNulls();
			}
		}

		private void TrimNulls()
		{
			while (nullKeys.Count > nullCacheCount)
			{
				var key = nullKeys.Last.Value;
				nullKeys.RemoveLast();
				nullNodes.Remove(key);
				Remove(key);
			}
		}
	}
}
