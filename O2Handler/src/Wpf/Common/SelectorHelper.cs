/*
 * Binds an editable list to a WPF Selector, with optional up, down, add and remove buttons. The
 * first fixedCount items are fixed: they cannot be moved, removed, or have another item swapped
 * into their place. Every change to the list goes through RaiseItemsChangedEvent. It notifies
 * listeners and then recomputes which buttons are enabled. Selection changes also recompute the
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace O2Handler.Wpf.Common
{
	public class SelectorHelper<T>
	{
		private readonly Selector selector;
		private readonly IList<T> items;
		/// <summary>
		/// Items at indexes 0 to fixedCount - 1 are fixed. Zero means every item can be edited.
		/// </summary>
		private readonly int fixedCount;
		private Button button_up;
		private Button button_down;
		private Button button_add;
		private Button button_remove;

		public SelectorHelper(Selector control, IList<T> items)
			: this(control, items, 0)
		{
		}

		public SelectorHelper(Selector selector, IList<T> items, int fixedCount)
		{
			if (selector == null)
				throw new ArgumentNullException("selector");
			if (items == null)
				throw new ArgumentNullException("items");
			if (fixedCount < 0)
				throw new ArgumentOutOfRangeException("fixedCount");

			this.selector = selector;
			this.items = items;
			this.fixedCount = fixedCount;

			// SelectedIndex is read by every button handler, so the selector must keep its current
			// item in step with the selection.
			selector.IsSynchronizedWithCurrentItem = true;
			selector.SelectionChanged += new SelectionChangedEventHandler(selector_SelectionChanged);

			Update();
		}

		public Button Button_Up
		{
			get { return this.button_up; }
			set
			{
				if (button_up != null)
					button_up.Click -= new System.Windows.RoutedEventHandler(button_up_Click);
				this.button_up = value;
				if (button_up != null)
					button_up.Click += new System.Windows.RoutedEventHandler(button_up_Click);
				UpdateButtonEnabled();
			}
		}

		public Button Button_Down
		{
			get { return this.button_down; }
			set
			{
				if (button_down != null)
					button_down.Click -= new System.Windows.RoutedEventHandler(button_down_Click);
				this.button_down = value;
				if (button_down != null)
					button_down.Click += new System.Windows.RoutedEventHandler(button_down_Click);
				UpdateButtonEnabled();
			}
		}

		public Button Button_Add
		{
			get { return this.button_add; }
			set
			{
				// No click handler is attached to the add button. Setting it only brings it under
				// the enabled-state logic.
				this.button_add = value;
				UpdateButtonEnabled();
			}
		}

		public Button Button_Remove
		{
			get { return this.button_remove; }
			set
			{
				if (button_remove != null)
					button_remove.Click -= new System.Windows.RoutedEventHandler(button_remove_Click);
				this.button_remove = value;
				if (button_remove != null)
					button_remove.Click += new System.Windows.RoutedEventHandler(button_remove_Click);
				UpdateButtonEnabled();
			}
		}

		private bool isEnabled = true;
		public bool IsEnabled
		{
		    get { return this.isEnabled; }
		    set
		    {
		        this.isEnabled = value;
		        // Disabling the helper also disables the selector and the up, down and remove
		        // buttons. The add button stays enabled.
		        this.selector.IsEnabled = value;
		        UpdateButtonEnabled();
		    }
		}

		public void Insert(int index, T value)
		{
			items.Insert(index, value);
			// Selecting the inserted index makes the new item current. Add inserts at Count, so it
			// selects the new last item.
			selector.SelectedIndex = index;
			RaiseItemsChangedEvent();
		}

		public void Add(T value)
		{
			this.Insert(items.Count, value);
		}

		public void Update()
		{
			// Selects the first item when there is one, and then re-raises the change event and
			// button state.
			if (items.Count != 0)
				selector.SelectedIndex = 0;
			RaiseItemsChangedEvent();
		}

		private event EventHandler itemsChanged;
		public event EventHandler ItemsChanged
		{
			add { itemsChanged += value; }
			remove { itemsChanged -= value; }
		}

		private void selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateButtonEnabled();
		}

		private void button_up_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var focusedIndex = selector.SelectedIndex;
			// Stops at the first item after the fixed block. For example, with fixedCount 2, index
			// 2 cannot move up, while index 3 swaps with index 2. A SelectedIndex of -1, meaning
			// no selection, also returns here.
			if (focusedIndex <= fixedCount)
				return;
			// Moves the item above to just after the selected one. The list swaps, and the
			// selected entry ends up one index lower.
			var entryAbove = items[focusedIndex - 1];
			items.RemoveAt(focusedIndex - 1);
			items.Insert(focusedIndex, entryAbove);
			RaiseItemsChangedEvent();
		}

		private void button_down_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var focusedIndex = selector.SelectedIndex;
			// Blocks fixed items, no selection (-1 when fixedCount is 0) and the last item, which
			// has nothing below it.
			if (focusedIndex < fixedCount || focusedIndex == items.Count - 1)
				return;
			var entryBelow = items[focusedIndex + 1];
			items.RemoveAt(focusedIndex + 1);
			items.Insert(focusedIndex, entryBelow);
			RaiseItemsChangedEvent();
		}

		private void button_remove_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			int focusedIndex = selector.SelectedIndex;
			// Returns when the selection is a fixed item, or when there is no selection and
			// fixedCount is 0.
			if (focusedIndex < fixedCount)
				return;
			items.RemoveAt(focusedIndex);
			RaiseItemsChangedEvent();
		}

		private void UpdateButtonEnabled()
		{
			var focusedIndex = selector.SelectedIndex;
			// With 5 items, fixedCount 1 and index 4, up is enabled because 4 > 1. Down is
			// disabled because 4 is not below 4. Remove is enabled.
			var common = focusedIndex >= fixedCount && isEnabled;
			SetEnabled(button_up, common && focusedIndex > fixedCount);
			SetEnabled(button_down, common && focusedIndex < items.Count - 1);
			SetEnabled(button_add, true);
			SetEnabled(button_remove, common);
		}

		/// <summary>
		/// Button slots that were never assigned stay null and are skipped.
		/// </summary>
		private void SetEnabled(System.Windows.UIElement element, bool value)
		{
			if (element == null)
				return;
			element.IsEnabled = value;
		}

		/// <summary>
		/// Listeners run before the buttons are refreshed, so they see the list as it now stands.
		/// </summary>
		private void RaiseItemsChangedEvent()
		{
			if (itemsChanged != null)
				itemsChanged(this, EventArgs.Empty);
			UpdateButtonEnabled();
		}
	}
}
