// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;

namespace FrozenLib.Collections
{
	public static class SelectList
	{
		/// <summary>
		/// A read-only view of source with selector applied to each item as it is read.
		/// </summary>
		public static SelectList<TSource, T> Select<TSource, T>(IList<TSource> source, Func<TSource, T> selector)
		{
			return new SelectList<TSource, T>(source, selector);
		}
	}

	/// <summary>
	/// A read-only list that reads through to its source and converts each item on access.
	/// </summary>
	public class SelectList<TSource, T> : IList<T>
	{
		private readonly IList<TSource> source;
		private readonly Func<TSource, T> selector;

		public SelectList(IList<TSource> source, Func<TSource, T> selector)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (selector == null) throw new ArgumentNullException("selector");
			this.source = source;
			this.selector = selector;
		}

		public T this[int index]
		{
			get { return selector(source[index]); }
			set { throw new NotSupportedException(); }
		}

		public int Count
		{
			get { return source.Count; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		public int IndexOf(T item)
		{
			var comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < source.Count; i++)
			{
				if (comparer.Equals(this[i], item)) return i;
			}
			return -1;
		}

		public bool Contains(T item)
		{
			return IndexOf(item) >= 0;
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			for (int i = 0; i < source.Count; i++)
			{
				array[arrayIndex + i] = this[i];
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			foreach (var item in source)
			{
				yield return selector(item);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		void IList<T>.Insert(int index, T item) { throw new NotSupportedException(); }
		void IList<T>.RemoveAt(int index) { throw new NotSupportedException(); }
		void ICollection<T>.Add(T item) { throw new NotSupportedException(); }
		void ICollection<T>.Clear() { throw new NotSupportedException(); }
		bool ICollection<T>.Remove(T item) { throw new NotSupportedException(); }
	}

	/// <summary>
	/// A read-only <see cref="SelectList{TSource, T}"/> over a notifying list that passes its
	/// range events on, with itself as sender.
	/// </summary>
	public class NotifySelectList<TSource, T> : SelectList<TSource, T>, INotifyList<T>
	{
		public NotifySelectList(INotifyList<TSource> source, Func<TSource, T> selector)
			: base(source, selector)
		{
			source.ItemsInserted += (sender, e) => Raise(ItemsInserted, e);
			source.ItemsRemove += (sender, e) => Raise(ItemsRemove, e);
			source.ItemsRemoved += (sender, e) => Raise(ItemsRemoved, e);
		}

		public event RangeEventHandler ItemsInserted;
		public event RangeEventHandler ItemsRemove;
		public event RangeEventHandler ItemsRemoved;

		private void Raise(RangeEventHandler handler, RangeEventArgs e)
		{
			if (handler != null) handler(this, e);
		}
	}
}
