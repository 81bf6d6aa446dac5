// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib.Collections;

namespace FrozenLib.Model.UIModel
{
	/// <summary>
	/// Stands for whichever list UI is its Source (or an empty one), so holders keep one object
	/// while the source changes. Its Items follow the source's items; a change of source raises
	/// the removal of the old items, the insertion of the new ones, then focus and selection events.
	/// </summary>
	public class ListUIRef<T> : IListUI<T>
	{
		private readonly NotifyList<IListUIItem<T>> items = new NotifyList<IListUIItem<T>>();
		private IListUI<T> source;

		public IListUI<T> Source
		{
			get { return source; }
			set
			{
				if (source == value) return;
				if (source != null)
				{
					source.Items.ItemsInserted -= source_ItemsInserted;
					source.Items.ItemsRemoved -= source_ItemsRemoved;
					source.FocusedItemChanged -= source_FocusedItemChanged;
					source.ItemSelectionChanged -= source_ItemSelectionChanged;
					source.SelectedItemsChanged -= source_SelectedItemsChanged;
					source.FocusAtInvoked -= source_FocusAtInvoked;
				}
				source = null;
				items.Clear();
				source = value;
				if (source != null)
				{
					items.InsertRange(0, source.Items);
					source.Items.ItemsInserted += source_ItemsInserted;
					source.Items.ItemsRemoved += source_ItemsRemoved;
					source.FocusedItemChanged += source_FocusedItemChanged;
					source.ItemSelectionChanged += source_ItemSelectionChanged;
					source.SelectedItemsChanged += source_SelectedItemsChanged;
					source.FocusAtInvoked += source_FocusAtInvoked;
				}
				if (FocusedItemChanged != null)
					FocusedItemChanged(this, new IndexChangedEventArgs<IListUIItem<T>>(-1, null, FocusedIndex, FocusedItem));
				if (SelectedItemsChanged != null) SelectedItemsChanged(this, EventArgs.Empty);
			}
		}

		public void ClearSource()
		{
			Source = null;
		}

		public INotifyList<IListUIItem<T>> Items
		{
			get { return items; }
		}

		public IEnumerable<IListUIItem<T>> SelectedItems
		{
			get { return source == null ? Enumerable.Empty<IListUIItem<T>>() : source.SelectedItems; }
		}

		public event EventHandler SelectedItemsChanged;
		public event ValueEventHandler<IListUIItem<T>> ItemSelectionChanged;

		public int FocusedIndex
		{
			get { return source == null ? -1 : source.FocusedIndex; }
		}

		public IListUIItem<T> FocusedItem
		{
			get { return source == null ? null : source.FocusedItem; }
		}

		public event IndexChangedEventHandler<IListUIItem<T>> FocusedItemChanged;
		public event EventHandler FocusAtInvoked;

		public void FocusUp(ListUIFocusMoveFlag flag)
		{
			if (source != null) source.FocusUp(flag);
		}

		public void FocusDown(ListUIFocusMoveFlag flag)
		{
			if (source != null) source.FocusDown(flag);
		}

		public void FocusAt(ListUIFocusAtFlag flag, int index)
		{
			if (source == null) throw new ArgumentOutOfRangeException("index");
			source.FocusAt(flag, index);
		}

		public void SelectAll()
		{
			if (source != null) source.SelectAll();
		}

		/// <summary>The values of the items with the focus, as a focused list.</summary>
		public IFocusedList<T> ToFocusedList()
		{
			return new FocusedValues(this);
		}

		private void source_ItemsInserted(object sender, RangeEventArgs e)
		{
			items.InsertRange(e.Index, source.Items.Skip(e.Index).Take(e.Length).ToArray());
		}

		private void source_ItemsRemoved(object sender, RangeEventArgs e)
		{
			items.RemoveRange(e.Range);
		}

		private void source_FocusedItemChanged(object sender, IndexChangedEventArgs<IListUIItem<T>> e)
		{
			if (FocusedItemChanged != null) FocusedItemChanged(this, e);
		}

		private void source_ItemSelectionChanged(object sender, ValueEventArgs<IListUIItem<T>> e)
		{
			if (ItemSelectionChanged != null) ItemSelectionChanged(this, e);
		}

		private void source_SelectedItemsChanged(object sender, EventArgs e)
		{
			if (SelectedItemsChanged != null) SelectedItemsChanged(this, e);
		}

		private void source_FocusAtInvoked(object sender, EventArgs e)
		{
			if (FocusAtInvoked != null) FocusAtInvoked(this, e);
		}

		private class FocusedValues : IFocusedList<T>
		{
			private readonly ListUIRef<T> owner;
			private readonly INotifyList<T> values;

			public FocusedValues(ListUIRef<T> owner)
			{
				this.owner = owner;
				values = owner.items.NotifySelect(i => i.Value);
				owner.FocusedItemChanged += owner_FocusedItemChanged;
			}

			public INotifyList<T> Items
			{
				get { return values; }
			}

			public int FocusedIndex
			{
				get { return owner.FocusedIndex; }
			}

			public event IndexChangedEventHandler<T> FocusedItemChanged;

			private void owner_FocusedItemChanged(object sender, IndexChangedEventArgs<IListUIItem<T>> e)
			{
				if (FocusedItemChanged == null) return;
				FocusedItemChanged(this, new IndexChangedEventArgs<T>(
					e.OldIndex, e.OldValue == null ? default(T) : e.OldValue.Value,
					e.NewIndex, e.NewValue == null ? default(T) : e.NewValue.Value));
			}
		}
	}
}
