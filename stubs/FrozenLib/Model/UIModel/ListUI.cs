// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Linq;
using FrozenLib.Collections;

namespace FrozenLib.Model.UIModel
{
	[Flags]
	public enum ListUIFocusAtFlag
	{
		/// <summary>The view need not scroll to the item.</summary>
		NoScroll = 1,
		/// <summary>Only moves the focus; the selection stays as it is.</summary>
		Touch = 2,
	}

	public enum ListUIFocusMoveFlag
	{
		/// <summary>The focused item becomes the only selected one.</summary>
		None,
		/// <summary>The focused item is added to the selection.</summary>
		Multiple,
		/// <summary>The focused item's selection is reversed.</summary>
		Toggle,
	}

	public interface IListUIItem<T>
	{
		T Value { get; }
		int Index { get; }
		bool IsSelected { get; set; }
		event EventHandler IsSelectedChanged;
		bool IsFocused { get; }
		event EventHandler IsFocusedChanged;
	}

	/// <summary>
	/// The model of a list view: items with selection and one focused item. When the focused item
	/// is removed the focus moves off it before the removal.
	/// </summary>
	public interface IListUI<T>
	{
		INotifyList<IListUIItem<T>> Items { get; }
		IEnumerable<IListUIItem<T>> SelectedItems { get; }
		event EventHandler SelectedItemsChanged;
		event ValueEventHandler<IListUIItem<T>> ItemSelectionChanged;
		int FocusedIndex { get; }
		IListUIItem<T> FocusedItem { get; }
		event IndexChangedEventHandler<IListUIItem<T>> FocusedItemChanged;
		/// <summary>Raised when FocusAt is called (a pick by the user).</summary>
		event EventHandler FocusAtInvoked;
		void FocusUp(ListUIFocusMoveFlag flag);
		void FocusDown(ListUIFocusMoveFlag flag);
		void FocusAt(ListUIFocusAtFlag flag, int index);
		void SelectAll();
	}

	/// <summary>
	/// A list model over a notifying list of values that may still be growing (ItemsCompleted
	/// false). FocusFirst asks to focus the first (matching) item, waiting for it to arrive;
	/// SelectAll also selects items arriving later. SelectedItemsCompleted tells whether the
	/// selection is final.
	/// </summary>
	public class ListUI<T> : IListUI<T>
	{
		private readonly NotifyList<Item> items = new NotifyList<Item>();
		private readonly INotifyList<IListUIItem<T>> itemsView;
		private INotifyList<T> values;
		private Item focused;
		private bool isSelectAll;
		private bool itemsCompleted;
		private bool isFocusRequested;
		private Func<T, bool> focusRequest;
		private bool selectedItemsCompleted = true;

		private class Item : IListUIItem<T>
		{
			private readonly ListUI<T> owner;
			private readonly T value;
			internal bool isSelected;

			public Item(ListUI<T> owner, T value, bool isSelected)
			{
				this.owner = owner;
				this.value = value;
				this.isSelected = isSelected;
			}

			public T Value
			{
				get { return value; }
			}

			public int Index
			{
				get { return owner.items.IndexOf(this); }
			}

			public bool IsSelected
			{
				get { return isSelected; }
				set
				{
					if (isSelected == value) return;
					if (!value) owner.SetIsSelectAll(false);
					owner.SetSelected(this, value);
					owner.RaiseSelectedItemsChanged();
				}
			}

			public event EventHandler IsSelectedChanged;

			public bool IsFocused
			{
				get { return owner.focused == this; }
			}

			public event EventHandler IsFocusedChanged;

			internal void RaiseIsSelectedChanged()
			{
				if (IsSelectedChanged != null) IsSelectedChanged(this, EventArgs.Empty);
			}

			internal void RaiseIsFocusedChanged()
			{
				if (IsFocusedChanged != null) IsFocusedChanged(this, EventArgs.Empty);
			}
		}

		public ListUI()
		{
			itemsView = ListExt<IListUIItem<T>>.NotifyFrom(items);
		}

		/// <summary>The values listed; the items follow its changes.</summary>
		public INotifyList<T> Values
		{
			get { return values; }
			set
			{
				if (values == value) return;
				if (values != null)
				{
					values.ItemsInserted -= values_ItemsInserted;
					values.ItemsRemoved -= values_ItemsRemoved;
					RemoveItems(0, items.Count);
				}
				values = value;
				if (values != null)
				{
					values.ItemsInserted += values_ItemsInserted;
					values.ItemsRemoved += values_ItemsRemoved;
					InsertItems(0, values.Count);
				}
			}
		}

		public INotifyList<IListUIItem<T>> Items
		{
			get { return itemsView; }
		}

		public IEnumerable<IListUIItem<T>> SelectedItems
		{
			get { return items.Where(i => i.isSelected).Cast<IListUIItem<T>>(); }
		}

		public IEnumerable<T> SelectedValues
		{
			get { return items.Where(i => i.isSelected).Select(i => i.Value); }
		}

		public event EventHandler SelectedItemsChanged;
		public event ValueEventHandler<IListUIItem<T>> ItemSelectionChanged;

		public int FocusedIndex
		{
			get { return focused == null ? -1 : items.IndexOf(focused); }
		}

		public IListUIItem<T> FocusedItem
		{
			get { return focused; }
		}

		public event IndexChangedEventHandler<IListUIItem<T>> FocusedItemChanged;
		public event EventHandler FocusAtInvoked;

		/// <summary>False while more values may still arrive.</summary>
		public bool ItemsCompleted
		{
			get { return itemsCompleted; }
			set
			{
				if (itemsCompleted == value) return;
				itemsCompleted = value;
				TryFocusRequest();
				UpdateSelectedItemsCompleted();
			}
		}

		public bool IsSelectAll
		{
			get { return isSelectAll; }
		}

		public event EventHandler IsSelectAllChanged;

		/// <summary>
		/// False while the selection can still change by arriving values: a focus request not yet
		/// met, or select-all before the values are complete.
		/// </summary>
		public bool SelectedItemsCompleted
		{
			get { return selectedItemsCompleted; }
		}

		public event EventHandler SelectedItemsCompletedChanged;

		public void FocusFirst()
		{
			FocusFirst(null);
		}

		/// <summary>
		/// Focuses and selects only the first value that matches (any value without a match
		/// function), now or when it arrives; when the values complete without a match, the first
		/// value is taken. A request on an empty list waits for the values of the next find.
		/// </summary>
		public void FocusFirst(Func<T, bool> match)
		{
			isFocusRequested = true;
			focusRequest = match;
			if (items.Count != 0) TryFocusRequest();
			UpdateSelectedItemsCompleted();
		}

		public void FocusAt(ListUIFocusAtFlag flag, int index)
		{
			if (index < 0 || items.Count <= index) throw new ArgumentOutOfRangeException("index");
			CancelFocusRequest();
			var item = items[index];
			if ((flag & ListUIFocusAtFlag.Touch) == 0) SelectOnly(item);
			SetFocus(item);
			if (FocusAtInvoked != null) FocusAtInvoked(this, EventArgs.Empty);
		}

		public void FocusUp(ListUIFocusMoveFlag flag)
		{
			FocusMove(-1, flag);
		}

		public void FocusDown(ListUIFocusMoveFlag flag)
		{
			FocusMove(1, flag);
		}

		public void SelectAll()
		{
			CancelFocusRequest();
			SetIsSelectAll(true);
			foreach (var item in items.ToArray()) SetSelected(item, true);
			RaiseSelectedItemsChanged();
		}

		private void FocusMove(int step, ListUIFocusMoveFlag flag)
		{
			if (items.Count == 0) return;
			CancelFocusRequest();
			var index = focused == null ? 0 : Math.Max(0, Math.Min(items.Count - 1, FocusedIndex + step));
			var item = items[index];
			switch (flag)
			{
				case ListUIFocusMoveFlag.Multiple:
					if (focused != null) SetSelected(focused, true);
					SetSelected(item, true);
					RaiseSelectedItemsChanged();
					break;
				case ListUIFocusMoveFlag.Toggle:
					item.IsSelected = !item.isSelected;
					break;
				default:
					SelectOnly(item);
					break;
			}
			SetFocus(item);
		}

		private void values_ItemsInserted(object sender, RangeEventArgs e)
		{
			InsertItems(e.Index, e.Length);
		}

		private void values_ItemsRemoved(object sender, RangeEventArgs e)
		{
			RemoveItems(e.Index, e.Length);
		}

		private void InsertItems(int index, int count)
		{
			if (count == 0) return;
			var list = new Item[count];
			for (int i = 0; i < count; i++) list[i] = new Item(this, values[index + i], isSelectAll);
			items.InsertRange(index, list);
			if (isSelectAll) RaiseSelectedItemsChanged();
			TryFocusRequest();
		}

		private void RemoveItems(int index, int count)
		{
			if (count == 0) return;
			var removed = items.Skip(index).Take(count).ToArray();
			// The focus leaves the range first: to the next item, else the one before.
			if (focused != null && Array.IndexOf(removed, focused) >= 0)
			{
				var next = index + count < items.Count ? items[index + count] : index > 0 ? items[index - 1] : null;
				if (next != null && !isSelectAll && focused.isSelected) SetSelected(next, true);
				SetFocus(next);
			}
			items.RemoveRange(index, count);
			if (removed.Any(i => i.isSelected)) RaiseSelectedItemsChanged();
		}

		private void TryFocusRequest()
		{
			if (!isFocusRequested) return;
			var item = items.FirstOrDefault(i => focusRequest == null || focusRequest(i.Value));
			if (item == null)
			{
				if (!itemsCompleted) return;
				item = items.FirstOrDefault();
			}
			isFocusRequested = false;
			focusRequest = null;
			if (item != null)
			{
				SelectOnly(item);
				SetFocus(item);
			}
			UpdateSelectedItemsCompleted();
		}

		private void CancelFocusRequest()
		{
			if (!isFocusRequested) return;
			isFocusRequested = false;
			focusRequest = null;
			UpdateSelectedItemsCompleted();
		}

		private void SelectOnly(Item item)
		{
			SetIsSelectAll(false);
			bool changed = false;
			foreach (var i in items.ToArray()) changed |= SetSelected(i, i == item);
			if (changed) RaiseSelectedItemsChanged();
		}

		private bool SetSelected(Item item, bool value)
		{
			if (item.isSelected == value) return false;
			item.isSelected = value;
			item.RaiseIsSelectedChanged();
			if (ItemSelectionChanged != null) ItemSelectionChanged(this, new ValueEventArgs<IListUIItem<T>>(item));
			return true;
		}

		private void SetFocus(Item item)
		{
			if (focused == item) return;
			var old = focused;
			var oldIndex = FocusedIndex;
			focused = item;
			if (FocusedItemChanged != null)
				FocusedItemChanged(this, new IndexChangedEventArgs<IListUIItem<T>>(oldIndex, old, FocusedIndex, item));
			if (old != null) old.RaiseIsFocusedChanged();
			if (item != null) item.RaiseIsFocusedChanged();
		}

		private void SetIsSelectAll(bool value)
		{
			if (isSelectAll == value) return;
			isSelectAll = value;
			if (IsSelectAllChanged != null) IsSelectAllChanged(this, EventArgs.Empty);
			UpdateSelectedItemsCompleted();
		}

		private void RaiseSelectedItemsChanged()
		{
			if (SelectedItemsChanged != null) SelectedItemsChanged(this, EventArgs.Empty);
		}

		private void UpdateSelectedItemsCompleted()
		{
			var value = !isFocusRequested && (!isSelectAll || itemsCompleted);
			if (selectedItemsCompleted == value) return;
			selectedItemsCompleted = value;
			if (SelectedItemsCompletedChanged != null) SelectedItemsCompletedChanged(this, EventArgs.Empty);
		}
	}
}
