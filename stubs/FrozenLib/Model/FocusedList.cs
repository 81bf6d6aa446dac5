// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib.Collections;

namespace FrozenLib.Model
{
	/// <summary>
	/// A notifying list with one focused position (-1 for none). While the list raises an item
	/// event its FocusedIndex already points at the focused item's new position; a focused item
	/// loses the focus before it is removed.
	/// </summary>
	public interface IFocusedList<T>
	{
		INotifyList<T> Items { get; }
		int FocusedIndex { get; }
		event IndexChangedEventHandler<T> FocusedItemChanged;
	}

	/// <summary>
	/// Keeps the items and the focus of a derived focused list and raises its events.
	/// </summary>
	public abstract class FocusedListBase<T> : IFocusedList<T>
	{
		protected readonly NotifyList<T> items = new NotifyList<T>();
		private int focusedIndex = -1;

		public INotifyList<T> Items
		{
			get { return items; }
		}

		public int FocusedIndex
		{
			get { return focusedIndex; }
		}

		public event IndexChangedEventHandler<T> FocusedItemChanged;

		/// <summary>Moves the focus and raises FocusedItemChanged.</summary>
		protected void SetFocus(int index)
		{
			if (focusedIndex == index) return;
			var old = focusedIndex;
			focusedIndex = index;
			if (FocusedItemChanged != null)
				FocusedItemChanged(this, new IndexChangedEventArgs<T>(old, ValueAt(old), index, ValueAt(index)));
		}

		/// <summary>Inserts, first shifting the focus past the new items when they come before it.</summary>
		protected void InsertItems(int index, IList<T> list)
		{
			if (list.Count == 0) return;
			if (focusedIndex >= index) focusedIndex += list.Count;
			items.InsertRange(index, list);
		}

		/// <summary>Removes items before the focused one or after it; the focus is kept on its item.</summary>
		protected void RemoveItems(int index, int count)
		{
			if (count == 0) return;
			if (focusedIndex >= index + count) focusedIndex -= count;
			items.RemoveRange(index, count);
		}

		private T ValueAt(int index)
		{
			return index < 0 || items.Count <= index ? default(T) : items[index];
		}
	}

	/// <summary>
	/// The part of a source list within ViewRadius of its focused item (of its start without focus).
	/// </summary>
	public class FocusedListViewport<T> : FocusedListBase<T>
	{
		private readonly IFocusedList<T> source;
		private int viewRadius;

		public FocusedListViewport(IFocusedList<T> source)
		{
			if (source == null) throw new ArgumentNullException("source");
			this.source = source;
			source.Items.ItemsInserted += (sender, e) => Update();
			source.Items.ItemsRemoved += (sender, e) => Update();
			source.FocusedItemChanged += (sender, e) => Update();
			Update();
		}

		public int ViewRadius
		{
			get { return viewRadius; }
			set
			{
				if (value < 0) throw new ArgumentOutOfRangeException("value");
				viewRadius = value;
				Update();
			}
		}

		/// <summary>
		/// Brings the items to the window of the source: a window that slid keeps its overlap (items
		/// before its first one leave, its items before the first kept one come in), then the
		/// unchanged head and tail stay and the middle is replaced. A focused item that leaves
		/// hands the focus to a staying one first.
		/// </summary>
		private void Update()
		{
			int focus = source.FocusedIndex;
			int center = Math.Max(focus, 0);
			int start = Math.Max(0, center - viewRadius);
			int end = (int)Math.Min(source.Items.Count, (long)center + viewRadius + 1);
			var window = source.Items.Skip(start).Take(Math.Max(0, end - start)).ToList();
			var comparer = EqualityComparer<T>.Default;

			int lead = window.Count == 0 ? -1 : items.IndexOf(window[0]);
			if (lead > 0)
			{
				if (FocusedIndex >= 0 && FocusedIndex < lead) SetFocus(lead);
				RemoveItems(0, lead);
			}
			int before = items.Count == 0 ? -1 : window.IndexOf(items[0]);
			if (before > 0) InsertItems(0, window.GetRange(0, before));

			int head = 0;
			while (head < items.Count && head < window.Count && comparer.Equals(items[head], window[head])) head++;
			int tail = 0;
			while (tail < items.Count - head && tail < window.Count - head
				&& comparer.Equals(items[items.Count - 1 - tail], window[window.Count - 1 - tail])) tail++;

			int removeCount = items.Count - head - tail;
			if (FocusedIndex >= head && FocusedIndex < head + removeCount)
				SetFocus(head > 0 ? head - 1 : tail > 0 ? head + removeCount : -1);
			RemoveItems(head, removeCount);
			InsertItems(head, window.GetRange(head, window.Count - head - tail));
			SetFocus(focus < 0 ? -1 : focus - start);
		}
	}

	/// <summary>
	/// The converted items of a source with a spacing item before, between and after them: the
	/// list is never empty, and source item i is at 2i+1. Without a source focus the first
	/// spacing is focused.
	/// </summary>
	public class SpacingFocusedList<TSource, T> : FocusedListBase<T>
	{
		private readonly IFocusedList<TSource> source;
		private readonly Func<TSource, T> convert;
		private readonly Func<T> spacing;

		public SpacingFocusedList(IFocusedList<TSource> source, Func<TSource, T> convert, Func<T> spacing)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (convert == null) throw new ArgumentNullException("convert");
			if (spacing == null) throw new ArgumentNullException("spacing");
			this.source = source;
			this.convert = convert;
			this.spacing = spacing;
			items.Add(spacing());
			SetFocus(0);
			Insert(0, source.Items.Count);
			SetFocus(ToIndex(source.FocusedIndex));
			source.Items.ItemsInserted += (sender, e) => Insert(e.Index, e.Length);
			source.Items.ItemsRemoved += (sender, e) => RemoveItems(e.Index * 2 + 1, e.Length * 2);
			source.FocusedItemChanged += (sender, e) => SetFocus(ToIndex(e.NewIndex));
		}

		private void Insert(int index, int count)
		{
			var list = new List<T>(count * 2);
			for (int i = 0; i < count; i++)
			{
				list.Add(convert(source.Items[index + i]));
				list.Add(spacing());
			}
			InsertItems(index * 2 + 1, list);
		}

		private static int ToIndex(int sourceIndex)
		{
			return sourceIndex < 0 ? 0 : sourceIndex * 2 + 1;
		}
	}

	/// <summary>
	/// One created item for each source item, in the same order, with the same focus.
	/// </summary>
	public class SyncFocusedList<TSource, T> : FocusedListBase<T>
	{
		private readonly IFocusedList<TSource> source;
		private readonly Func<TSource, T> create;

		public SyncFocusedList(IFocusedList<TSource> source, Func<TSource, T> create)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (create == null) throw new ArgumentNullException("create");
			this.source = source;
			this.create = create;
			Insert(0, source.Items.Count);
			SetFocus(source.FocusedIndex);
			source.Items.ItemsInserted += (sender, e) => Insert(e.Index, e.Length);
			source.Items.ItemsRemoved += (sender, e) => RemoveItems(e.Index, e.Length);
			source.FocusedItemChanged += (sender, e) => SetFocus(e.NewIndex);
		}

		private void Insert(int index, int count)
		{
			var list = new List<T>(count);
			for (int i = 0; i < count; i++) list.Add(create(source.Items[index + i]));
			InsertItems(index, list);
		}
	}
}
