// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;

namespace FrozenLib.Collections
{
	/// <summary>
	/// An unordered collection that announces each item added and removed.
	/// </summary>
	public interface INotifySet<T> : IEnumerable<T>
	{
		event ValueEventHandler<T> Added;
		event ValueEventHandler<T> Removed;
	}

	/// <summary>
	/// A base for sets that raise the <see cref="INotifySet{T}"/> events with themselves as sender.
	/// </summary>
	public abstract class NotifySetBase<T> : INotifySet<T>
	{
		public event ValueEventHandler<T> Added;
		public event ValueEventHandler<T> Removed;

		public abstract IEnumerator<T> GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		protected void OnAdded(T value)
		{
			var handler = Added;
			if (handler != null) handler(this, new ValueEventArgs<T>(value));
		}

		protected void OnRemoved(T value)
		{
			var handler = Removed;
			if (handler != null) handler(this, new ValueEventArgs<T>(value));
		}
	}

	/// <summary>
	/// A set of fixed items; it never changes.
	/// </summary>
	public class FixedNotifySet<T> : NotifySetBase<T>
	{
		private readonly T[] items;

		public FixedNotifySet(params T[] items)
		{
			if (items == null) throw new ArgumentNullException("items");
			this.items = (T[])items.Clone();
		}

		public override IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)items).GetEnumerator();
		}
	}

	/// <summary>
	/// A dictionary whose Values set announces the values added and removed.
	/// </summary>
	public class NotifyDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> table = new Dictionary<TKey, TValue>();
		private readonly ValueSet values;

		public NotifyDictionary()
		{
			values = new ValueSet(this);
		}

		public INotifySet<TValue> Values
		{
			get { return values; }
		}

		/// <summary>
		/// Throws, as <see cref="Dictionary{TKey, TValue}.Add"/> does, when the key is present.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			table.Add(key, value);
			values.RaiseAdded(value);
		}

		public bool Remove(TKey key)
		{
			TValue value;
			if (!table.TryGetValue(key, out value)) return false;
			table.Remove(key);
			values.RaiseRemoved(value);
			return true;
		}

		private class ValueSet : NotifySetBase<TValue>
		{
			private readonly NotifyDictionary<TKey, TValue> owner;

			public ValueSet(NotifyDictionary<TKey, TValue> owner)
			{
				this.owner = owner;
			}

			public void RaiseAdded(TValue value)
			{
				OnAdded(value);
			}

			public void RaiseRemoved(TValue value)
			{
				OnRemoved(value);
			}

			public override IEnumerator<TValue> GetEnumerator()
			{
				return owner.table.Values.GetEnumerator();
			}
		}
	}

	/// <summary>
	/// Stands for whichever set is its Source. Changing the source reports every old item as
	/// removed and every new item as added, so followers of this set stay in step.
	/// </summary>
	public class NotifySetRef<T> : NotifySetBase<T>
	{
		private INotifySet<T> source;

		public INotifySet<T> Source
		{
			get { return source; }
			set
			{
				if (source == value) return;
				var old = source;
				if (old != null)
				{
					old.Added -= source_Added;
					old.Removed -= source_Removed;
					source = null;
					foreach (var item in old)
					{
						OnRemoved(item);
					}
				}
				source = value;
				if (value != null)
				{
					value.Added += source_Added;
					value.Removed += source_Removed;
					foreach (var item in value)
					{
						OnAdded(item);
					}
				}
			}
		}

		public void ClearSource()
		{
			Source = null;
		}

		public override IEnumerator<T> GetEnumerator()
		{
			var current = source;
			if (current == null) return ((IEnumerable<T>)EmptyArray<T>.Default).GetEnumerator();
			return current.GetEnumerator();
		}

		private void source_Added(object sender, ValueEventArgs<T> e)
		{
			OnAdded(e.Value);
		}

		private void source_Removed(object sender, ValueEventArgs<T> e)
		{
			OnRemoved(e.Value);
		}
	}

	/// <summary>
	/// Starts a derived set from a source set: <c>set.Make().NotifyOfType&lt;U&gt;()</c>.
	/// </summary>
	public class NotifySetMaker<T>
	{
		private readonly INotifySet<T> source;

		public NotifySetMaker(INotifySet<T> source)
		{
			if (source == null) throw new ArgumentNullException("source");
			this.source = source;
		}

		/// <summary>
		/// A live view of the items that are of type TResult.
		/// </summary>
		public INotifySet<TResult> NotifyOfType<TResult>()
		{
			return new OfTypeSet<TResult>(source);
		}

		private class OfTypeSet<TResult> : NotifySetBase<TResult>
		{
			private readonly INotifySet<T> source;

			public OfTypeSet(INotifySet<T> source)
			{
				this.source = source;
				source.Added += (sender, e) => { if (e.Value is TResult) OnAdded((TResult)(object)e.Value); };
				source.Removed += (sender, e) => { if (e.Value is TResult) OnRemoved((TResult)(object)e.Value); };
			}

			public override IEnumerator<TResult> GetEnumerator()
			{
				foreach (var item in source)
				{
					if (item is TResult) yield return (TResult)(object)item;
				}
			}
		}
	}

	public static class NotifySetExt
	{
		public static NotifySetMaker<T> Make<T>(this INotifySet<T> source)
		{
			return new NotifySetMaker<T>(source);
		}

		/// <summary>
		/// A live set of the converted items. Each item is converted once while it is in the
		/// source, so Removed reports the same object that Added did.
		/// </summary>
		public static INotifySet<TResult> ToSyncSet<T, TResult>(this INotifySet<T> source, Func<T, TResult> selector)
		{
			return new SyncSet<T, TResult>(source, selector);
		}

		private class SyncSet<T, TResult> : NotifySetBase<TResult>
		{
			private readonly INotifySet<T> source;
			private readonly Func<T, TResult> selector;
			private readonly Dictionary<T, TResult> map = new Dictionary<T, TResult>();

			public SyncSet(INotifySet<T> source, Func<T, TResult> selector)
			{
				if (source == null) throw new ArgumentNullException("source");
				if (selector == null) throw new ArgumentNullException("selector");
				this.source = source;
				this.selector = selector;
				source.Added += source_Added;
				source.Removed += source_Removed;
			}

			public override IEnumerator<TResult> GetEnumerator()
			{
				foreach (var item in source)
				{
					yield return Get(item);
				}
			}

			private TResult Get(T item)
			{
				TResult result;
				if (!map.TryGetValue(item, out result))
				{
					result = selector(item);
					map.Add(item, result);
				}
				return result;
			}

			private void source_Added(object sender, ValueEventArgs<T> e)
			{
				OnAdded(Get(e.Value));
			}

			private void source_Removed(object sender, ValueEventArgs<T> e)
			{
				TResult result;
				if (!map.TryGetValue(e.Value, out result)) result = selector(e.Value);
				map.Remove(e.Value);
				OnRemoved(result);
			}
		}
	}
}
