/*
 * Mirrors a list model into a WPF ListView, with one ListViewItem per model item, and keeps
 * selection and focus in step both ways. Attach sets the source on an internal ListUIRef. A
 * NotifyListHelper over its Items reports inserts and removals; these add or drop views at the
 * same index and call OnItemInit or OnItemExit for the subclass. User selection is written back to
 * the model and moves model focus. The ListView is collapsed while it is empty.
 */
using System;
using System.Linq;
using FrozenLib.Model.UIModel;
using FrozenLib.Collections;
using System.Windows.Controls;
using System.Windows;
using FrozenLib;
using FrozenLib.Threading;

namespace O2Lib.UI {
	public abstract class ListUIBinderBase<T, TTag> : IDisposable {
		#region ItemType

		/// <summary>
		/// Ties a model item to its view; the view's Tag points back here, which is what GetItem
		/// relies on.
		/// </summary>
		protected class ItemType {
			public readonly IListUIItem<T> Item;
			public readonly ListViewItem View;
			readonly ListUIBinderBase<T, TTag> owner;
			private TTag tag;
			public ItemType(ListUIBinderBase<T, TTag> owner, IListUIItem<T> item) {
				this.owner = owner;
				this.Item = item;
				this.View = new ListViewItem();
				this.View.Tag = this;
				this.View.IsSelected = Item.IsSelected;
			}
			public TTag Tag { get { return tag; } set { tag = value; } }
		}
		#endregion
		readonly ListView listView;

		private readonly ListUIRef<T> listUI = new ListUIRef<T>();
		protected abstract UIElement OnItemInit(ItemType item);
		protected virtual void OnItemExit(ItemType item) { }

		public ListUIBinderBase(ListView listView) {
			if (listView == null) throw new ArgumentNullException("listView");
			this.listView = listView;

			listUI.FocusedItemChanged += new IndexChangedEventHandler<IListUIItem<T>>(listUI_FocusedItemChanged);
			listUI.ItemSelectionChanged += new ValueEventHandler<IListUIItem<T>>(listUI_ItemSelectionChanged);

			this.listView.SelectionChanged += new SelectionChangedEventHandler(listView_SelectionChanged);

			UpdateVisibility();

			// Insert and remove events carry the index in listUI.Items. The ListView keeps views
			// at those same indices, so GetItem(int) lines up with model indices.
			var helper = new NotifyListHelper<IListUIItem<T>>(this.listUI.Items);
			helper.ItemInserted += new ListItemEventHandler<IListUIItem<T>>(helper_ItemInserted);
			helper.ItemRemove += new ListItemEventHandler<IListUIItem<T>>(helper_ItemRemove);
		}

	public void Dispose() { 
			listUI.ClearSource();
		}


		#region Attach

		protected void Attach(IListUI<T> listUI) {
			this.listUI.Source = listUI;
		}

		#endregion

		protected ItemType GetItem(ListViewItem item) {
			return (ItemType)item.Tag;
		}
		protected ItemType GetItem(int index) {
			return GetItem((ListViewItem)listView.Items[index]);
		}



		void helper_ItemInserted(object sender, ListItemEventArgs<IListUIItem<T>> e) {
			var item = new ItemType(this, listUI.Items[e.Index]);
			item.View.Content = OnItemInit(item);

			listView.Items.Insert(e.Index, item.View);
			UpdateVisibility();
		}

		void helper_ItemRemove(object sender, ListItemEventArgs<IListUIItem<T>> e) {
			var item = GetItem(e.Index);
			OnItemExit(item);

			// Tag is cleared before removal. If the view was selected, listView_SelectionChanged
			// then gets null for it, and the null check there skips it.
			item.View.Tag = null;
			listView.Items.RemoveAt(e.Index);
			UpdateVisibility();
		}

		private void UpdateVisibility() {
			listView.Visibility = listView.Items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
		}

		void listUI_FocusedItemChanged(object sender, IndexChangedEventArgs<IListUIItem<T>> e) {
			// -1 means nothing is focused; otherwise the view at that index is scrolled into
			// sight.
			if (listUI.FocusedIndex != -1) {
				listView.ScrollIntoView(listView.Items[listUI.FocusedIndex]);
			}
		}

		void listUI_ItemSelectionChanged(object sender, ValueEventArgs<IListUIItem<T>> args) {
			var item = GetItem(args.Value.Index);
			item.View.IsSelected = args.Value.IsSelected;
		}

		void listView_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			bool updated = false;
			foreach (ListViewItem view in e.AddedItems) {
				var item = GetItem(view);
				// Only items whose model state differs are written, so echoes from
				// listUI_ItemSelectionChanged do not count as updates.
				if (!item.Item.IsSelected) {
					item.Item.IsSelected = true;
					updated = true;
				}
			}
			foreach (ListViewItem view in e.RemovedItems) {
				var item = GetItem(view);
				if (item != null && item.Item.IsSelected) {
					item.Item.IsSelected = false;
					updated = true;
				}
			}

			var selectedIndex = listView.SelectedIndex;
			if (selectedIndex != -1) {
				// Focus moves to SelectedIndex, the first selected row, only when this event
				// changed model selection. Selection pushed in from the model therefore does not
				// move focus.
				if (updated) listUI.FocusAt(ListUIFocusAtFlag.NoScroll | ListUIFocusAtFlag.Touch, selectedIndex);

			}
		}

	}

}
