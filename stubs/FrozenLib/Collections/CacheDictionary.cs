// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;

namespace FrozenLib.Collections
{
	/// <summary>
	/// A cache by key. Add stores or replaces a value; TryGetValue may miss for keys once added.
	/// </summary>
	public interface ICacheDictionary<TKey, TValue>
	{
		void Add(TKey key, TValue value);
		bool TryGetValue(TKey key, out TValue value);
	}

	/// <summary>
	/// Keeps the MinCacheCount most recently added or read entries for sure; older entries are
	/// held only weakly and are gone once the garbage collector takes their values. Not thread
	/// safe: callers lock the dictionary.
	/// </summary>
	public class CacheDictionary<TKey, TValue> : ICacheDictionary<TKey, TValue>, IEnumerable<KeyValuePair<TKey, TValue>>
	{
		private class Entry
		{
			public TKey Key;
			public object Strong;
			public WeakReference Weak;
			public bool IsNull;
		}

		private readonly Dictionary<TKey, LinkedListNode<Entry>> table = new Dictionary<TKey, LinkedListNode<Entry>>();
		/// <summary>
		/// Most recent first; the first strongCount entries hold their values strongly.
		/// </summary>
		private readonly LinkedList<Entry> order = new LinkedList<Entry>();
		private int strongCount;
		private int minCacheCount = 128;

		public int MinCacheCount
		{
			get { return minCacheCount; }
			set
			{
				if (value < 0) throw new ArgumentOutOfRangeException("value");
				minCacheCount = value;
				Trim();
			}
		}

		/// <summary>
		/// Stores the value, replacing one under the same key, as the most recent entry.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			LinkedListNode<Entry> node;
			if (table.TryGetValue(key, out node))
			{
				Unlink(node);
			}
			else
			{
				node = new LinkedListNode<Entry>(new Entry { Key = key });
				table.Add(key, node);
			}
			node.Value.IsNull = value == null;
			node.Value.Strong = value;
			node.Value.Weak = null;
			order.AddFirst(node);
			strongCount++;
			Trim();
		}

		/// <summary>
		/// A hit makes the entry the most recent one again.
		/// </summary>
		public bool TryGetValue(TKey key, out TValue value)
		{
			value = default(TValue);
			LinkedListNode<Entry> node;
			if (!table.TryGetValue(key, out node)) return false;
			object v;
			if (!TryGetLive(node.Value, out v))
			{
				Unlink(node);
				table.Remove(key);
				return false;
			}
			value = (TValue)v;
			Add(key, value);
			return true;
		}

		/// <summary>
		/// The live entries, most recent first.
		/// </summary>
		public KeyValuePair<TKey, TValue>[] ToArray()
		{
			var list = new List<KeyValuePair<TKey, TValue>>(order.Count);
			foreach (var entry in order)
			{
				object v;
				if (TryGetLive(entry, out v)) list.Add(new KeyValuePair<TKey, TValue>(entry.Key, (TValue)v));
			}
			return list.ToArray();
		}

		/// <summary>
		/// Enumerates a snapshot of the live entries, most recent first.
		/// </summary>
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return ((IEnumerable<KeyValuePair<TKey, TValue>>)ToArray()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private static bool TryGetLive(Entry entry, out object value)
		{
			if (entry.Weak == null || entry.IsNull)
			{
				value = entry.Strong;
				return true;
			}
			value = entry.Weak.Target;
			return value != null;
		}

		private void Unlink(LinkedListNode<Entry> node)
		{
			if (node.Value.Weak == null) strongCount--;
			order.Remove(node);
		}

		/// <summary>
		/// Turns entries past MinCacheCount weak and forgets weak entries whose values are gone.
		/// </summary>
		private void Trim()
		{
			var node = order.Last;
			while (node != null && strongCount > minCacheCount)
			{
				var prev = node.Previous;
				var entry = node.Value;
				if (entry.Weak == null)
				{
					strongCount--;
					if (entry.IsNull)
					{
						// A null value cannot be held weakly; the entry is dropped instead.
						order.Remove(node);
						table.Remove(entry.Key);
					}
					else
					{
						entry.Weak = new WeakReference(entry.Strong);
						entry.Strong = null;
					}
				}
				node = prev;
			}
			node = order.Last;
			while (node != null && node.Value.Weak != null)
			{
				var prev = node.Previous;
				if (!node.Value.Weak.IsAlive)
				{
					order.Remove(node);
					table.Remove(node.Value.Key);
				}
				node = prev;
			}
		}
	}

	/// <summary>
	/// The cache of the older loaders; it behaves as <see cref="CacheDictionary{TKey, TValue}"/>.
	/// </summary>
	public class CacheDictionaryOld<TKey, TValue> : CacheDictionary<TKey, TValue>
	{
	}
}
