/*
 * Holds a lazily built node array and a per-key value cache for one folder. Nodes enumerates the
 * source once, under a lock on the cache dictionary. GetCache creates an entry under that lock and
 * then computes its value outside it, so slow computations for different keys do not block each
 * other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Lib
{
	public class NodeFolder : INodeFolder
	{
		#region コンストラクタの処理とか

		readonly IEnumerable<INode> source;
		INode[] nodes;

		public NodeFolder(IEnumerable<INode> source)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			this.source = source;
		}

		#endregion

		#region INodeFolder メンバ

		readonly Dictionary<object, CacheEntry> caches = new Dictionary<object, CacheEntry>();

		private object lockKey
		{
			get { return this.caches; }
		}

		public INode[] Nodes
		{
			get
			{
				lock (this.lockKey)
				{
					if (this.nodes == null)
						this.nodes = this.source.IgnoreErrors().ToArray();

					return this.nodes;
				}
			}
		}

		public T GetCache<T>(object key, Func<INodeFolder, T> getValue)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			if (getValue == null)
				throw new ArgumentNullException("getValue");

			CacheEntry entry;

			lock (this.caches)
			{
				if (!this.caches.TryGetValue(key, out entry))
				{
					entry = new CacheEntry();
					this.caches.Add(key, entry);
				}
			}

			return entry.GetValue(this, getValue);
		}

		private class CacheEntry
		{
			private object value;
			private object lockKey = new object();

			/// <summary>
			/// The entry's lock object doubles as the not-yet-computed flag and is cleared after
			/// the value is stored, so later reads skip locking. If getValue throws, the flag stays
			/// set and the next call retries. The stored value is cast to T, so callers sharing a
			/// key must ask for the same type.
			/// </summary>
			public T GetValue<T>(INodeFolder folder, Func<INodeFolder, T> getValue)
			{
				var key = this.lockKey;
				if (key == null)
					return (T)this.value;

				lock (key)
				{
					if (this.lockKey == null)
						return (T)this.value;

					var value = getValue(folder);
					this.value = value;
					this.lockKey = null;
					return value;
				}
			}
		}

		#endregion
	}
}
