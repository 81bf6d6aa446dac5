// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;

namespace FrozenLib.Collections
{
	/// <summary>
	/// A list that announces changes by ranges: ItemsInserted after items are inserted,
	/// ItemsRemove before items are removed (they can still be read), ItemsRemoved after.
	/// </summary>
	public interface INotifyList : IEnumerable
	{
		event RangeEventHandler ItemsInserted;
		event RangeEventHandler ItemsRemove;
		event RangeEventHandler ItemsRemoved;
	}

	public interface INotifyList<T> : IList<T>, INotifyList
	{
	}

	/// <summary>
	/// A <see cref="List{T}"/> that raises the <see cref="INotifyList"/> events. Replacing an
	/// item counts as a removal and an insertion at that index. Empty changes raise nothing.
	/// </summary>
	public class NotifyList<T> : INotifyList<T>
	{
		private readonly List<T> items = new List<T>();

		public event RangeEventHandler ItemsInserted;
		public event RangeEventHandler ItemsRemove;
		public event RangeEventHandler ItemsRemoved;

		public int Count
		{
			get { return items.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public T this[int index]
		{
			get { return items[index]; }
			set
			{
				if (index < 0 || items.Count <= index) throw new ArgumentOutOfRangeException("index");
				var range = new IntRange(index, 1);
				OnItemsRemove(range);
				items[index] = value;
				OnItemsRemoved(range);
				OnItemsInserted(range);
			}
		}

		public int IndexOf(T item)
		{
			return items.IndexOf(item);
		}

		public bool Contains(T item)
		{
			return items.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public void Add(T item)
		{
			Insert(items.Count, item);
		}

		public void Insert(int index, T item)
		{
			items.Insert(index, item);
			OnItemsInserted(new IntRange(index, 1));
		}

		public void InsertRange(int index, IEnumerable<T> collection)
		{
			if (collection == null) throw new ArgumentNullException("collection");
			var count = items.Count;
			items.InsertRange(index, collection);
			var inserted = items.Count - count;
			if (inserted != 0) OnItemsInserted(new IntRange(index, inserted));
		}

		public bool Remove(T item)
		{
			var index = items.IndexOf(item);
			if (index < 0) return false;
			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			RemoveRange(index, 1);
		}

		public void RemoveRange(int index, int count)
		{
			RemoveRange(new IntRange(index, count));
		}

		public void RemoveRange(IntRange range)
		{
			if (!range.IsValid(items.Count)) throw new ArgumentOutOfRangeException("range");
			if (range.Length == 0) return;
			OnItemsRemove(range);
			items.RemoveRange(range.Index, range.Length);
			OnItemsRemoved(range);
		}

		public void Clear()
		{
			RemoveRange(new IntRange(0, items.Count));
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		protected virtual void OnItemsInserted(IntRange range)
		{
			var handler = ItemsInserted;
			if (handler != null) handler(this, new RangeEventArgs(range));
		}

		protected virtual void OnItemsRemove(IntRange range)
		{
			var handler = ItemsRemove;
			if (handler != null) handler(this, new RangeEventArgs(range));
		}

		protected virtual void OnItemsRemoved(IntRange range)
		{
			var handler = ItemsRemoved;
			if (handler != null) handler(this, new RangeEventArgs(range));
		}
	}

	/// <summary>
	/// Turns the range events of a list into one event per item: ItemInserted in ascending order
	/// after an insertion, ItemRemove in descending order before a removal, so a mirror list can
	/// insert or remove at each reported index in turn. Items already present are not reported.
	/// </summary>
	public class NotifyListHelper<T>
	{
		private readonly INotifyList<T> list;

		public NotifyListHelper(INotifyList<T> list)
		{
			if (list == null) throw new ArgumentNullException("list");
			this.list = list;
			list.ItemsInserted += list_ItemsInserted;
			list.ItemsRemove += list_ItemsRemove;
		}

		public event ListItemEventHandler<T> ItemInserted;
		public event ListItemEventHandler<T> ItemRemove;

		private void list_ItemsInserted(object sender, RangeEventArgs e)
		{
			var handler = ItemInserted;
			if (handler == null) return;
			for (int i = e.Index; i < e.Range.End; i++)
			{
				handler(this, new ListItemEventArgs<T>(i, list[i]));
			}
		}

		private void list_ItemsRemove(object sender, RangeEventArgs e)
		{
			var handler = ItemRemove;
			if (handler == null) return;
			for (int i = e.Range.End - 1; i >= e.Index; i--)
			{
				handler(this, new ListItemEventArgs<T>(i, list[i]));
			}
		}
	}
}
