/*
 * Mirrors a list UI that lives on one thread (source) onto another thread (owner) so the owner
 * side can bind to it. On creation it queues Attach on the source thread, which snapshots the
 * items, focus and selection and then subscribes to the source's events. Each source event becomes
 * work queued on the owner thread, where the mirrored items, focus and selection events are
 * updated. Requests from the owner side, such as selecting an item or focusing an index, go the
 * other way as work queued on the source thread. Most public members check they run on the owner
 * thread, though SelectAll does not, and Dispose queues Detach to unsubscribe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FrozenLib;
using FrozenLib.Collections;
using FrozenLib.Model.UIModel;
using FrozenLib.Threading;

namespace O2Lib.ObjectModel
{
    public class AsyncListUIProxy<T> : IListUI<T>, IDisposable
    {
        private readonly IMainThread owner;
        private readonly IMainThread source;
        private readonly IListUI<T> sourceList;
        /// <summary>
        /// The owner-thread copy of the source items, changed only by work queued on the owner
        /// thread.
        /// </summary>
        private readonly NotifyList<ListUIItem> items = new NotifyList<ListUIItem>();
        private readonly INotifyList<IListUIItem<T>> itemsReadOnly;
        /// <summary>
        /// A source-thread list kept in step with the source list's insertions and removals.
        /// </summary>
        private readonly List<ListUIItem> itemsSyncSource = new List<ListUIItem>();
        /// <summary>
        /// The owner-side focused wrapper, or null when the source has no focus; it is set only in
        /// SyncSetFocus.
        /// </summary>
        private ListUIItem focusedItem;
        private bool isDisposed;

        /// <summary>
        /// An owner-side wrapper for one source item that caches its selection, so reads need no
        /// cross-thread call.
        /// </summary>
        private class ListUIItem : IListUIItem<T>
        {
            private readonly AsyncListUIProxy<T> owner;
            private readonly IListUIItem<T> source;

            public ListUIItem(AsyncListUIProxy<T> owner, IListUIItem<T> source)
            {
                this.owner = owner;
                this.source = source;
                // Read on the source thread, since wrappers are created there in AsyncAddRange.
                this.isSelected = source.IsSelected;
            }

            private bool isSelected;

            public bool IsSelected
            {
                get
                {
                    return this.isSelected;
                }

                set
                {
                    if (this.isSelected == value)
                    {
                        return;
                    }

                    // The local state and its events change at once, while the source item is
                    // updated later on the source thread. When that change echoes back through
                    // ItemSelectionChanged, SetSelected sees the same value and does nothing.
                    this.SetSelected(value);
                    this.owner.source.QueueWorkAsync(
                        () =>
                        this.source.IsSelected = value);
                }
            }

            public event EventHandler IsSelectedChanged;

            public bool IsFocused
            {
                get { return this == this.owner.FocusedItem; }
            }

            public event EventHandler IsFocusedChanged;

            public void RaiseIsFocusedChangedEvent()
            {
                if (this.IsFocusedChanged != null)
                {
                    this.IsFocusedChanged(this, EventArgs.Empty);
                }
            }

            public T Value
            {
                get { return this.source.Value; }
            }

            public int Index
            {
                get
                {
                    this.owner.CheckAccessOwner();
                    // A lookup in the owner-side list, so the result reflects the mirrored order,
                    // not the source's.
                    return this.owner.items.IndexOf(this);
                }
            }

            public IListUIItem<T> Source
            {
                get { return this.source; }
            }

            /// <summary>
            /// Shared by the user setter and by mirrored source changes. It raises the proxy-wide
            /// ItemSelectionChanged before the item's own IsSelectedChanged.
            /// </summary>
            public void SetSelected(bool value)
            {
                if (this.isSelected == value)
                {
                    return;
                }

                this.isSelected = value;
                if (this.owner.ItemSelectionChanged != null)
                {
                    this.owner.ItemSelectionChanged(this.owner, new ValueEventArgs<IListUIItem<T>>(this));
                }

                if (this.IsSelectedChanged != null)
                {
                    this.IsSelectedChanged(this, EventArgs.Empty);
                }
            }
        }

        public AsyncListUIProxy(IMainThread owner, IMainThread source, IListUI<T> sourceList)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            if (source == null)
                throw new ArgumentNullException("source");
            if (sourceList == null)
                throw new ArgumentNullException("sourceList");
            this.owner = owner;
            this.source = source;
            this.sourceList = sourceList;
            // The constructor itself must run on the owner thread.
            this.CheckAccessOwner();
            this.itemsReadOnly = ListExt<IListUIItem<T>>.NotifyFrom(this.items);
            // Nothing is mirrored until Attach runs on the source thread, so Items starts empty.
            this.source.QueueWorkAsync(
                this.Attach);
        }

        public void Dispose()
        {
            this.CheckAccessOwner();
            // Repeated calls do nothing; only the first queues Detach.
            if (this.isDisposed)
            {
                return;
            }

            this.isDisposed = true;
            this.source.QueueWorkAsync(
                this.Detach);
        }

        public INotifyList<IListUIItem<T>> Items
        {
            get
            {
                this.CheckAccessOwner();
                return this.itemsReadOnly;
            }
        }

        public IEnumerable<IListUIItem<T>> SelectedItems
        {
            get
            {
                this.CheckAccessOwner();
                foreach (var item in this.items)
                {
                    if (item.IsSelected)
                    {
                        yield return item;
                    }
                }
            }
        }

        public event EventHandler SelectedItemsChanged;

        public event ValueEventHandler<IListUIItem<T>> ItemSelectionChanged;

        public int FocusedIndex
        {
            get
            {
                this.CheckAccessOwner();
                if (this.focusedItem == null)
                {
                    return -1;
                }

                return this.items.IndexOf(this.focusedItem);
            }
        }

        public IListUIItem<T> FocusedItem
        {
            get
            {
                this.CheckAccessOwner();
                return this.focusedItem;
            }
        }

        public event IndexChangedEventHandler<IListUIItem<T>> FocusedItemChanged;

        public event EventHandler FocusAtInvoked;

        public void FocusUp(ListUIFocusMoveFlag flag)
        {
            this.CheckAccessOwner();
            throw new InvalidOperationException();
        }

        public void FocusDown(ListUIFocusMoveFlag flag)
        {
            this.CheckAccessOwner();
            throw new InvalidOperationException();
        }

        public void FocusAt(ListUIFocusAtFlag flag, int index)
        {
            this.CheckAccessOwner();
            // The index refers to the owner-side list, which can lag behind the source list.
            if (index < 0 || this.items.Count <= index)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            var item = this.items[index];
            this.source.QueueWorkAsync(
                () =>
                {
                    // The source index is looked up again on the source thread because the item
                    // may have moved or been removed since the request was queued. A result of -1
                    // means the item is gone, and the request is dropped.
                    var sourceIdx = item.Source.Index;
                    if (sourceIdx == -1)
                    {
                        return;
                    }

                    this.sourceList.FocusAt(flag, sourceIdx);
                });
        }

        public void SelectAll()
        {
            // Forwarded to the source thread without an owner-thread check.
            this.source.QueueWorkAsync(
                this.sourceList.SelectAll);
        }

        private void sourceListUI_FocusedItemChanged(object sender, IndexChangedEventArgs<IListUIItem<T>> e)
        {
            this.AsyncSetFocus(this.sourceList.FocusedIndex);
        }

        private void sourceListUI_FocusAtInvoked(object sender, EventArgs e)
        {
            this.owner.QueueWorkAsync(
                () =>
                {
                    if (this.FocusAtInvoked != null)
                    {
                        this.FocusAtInvoked(this, EventArgs.Empty);
                    }
                });
        }

        private void sourceListUI_SelectedItemsChanged(object sender, EventArgs e)
        {
            this.AsyncSelectedItemsChanged();
        }

        private void sourceListUI_ItemSelectionChanged(object sender, ValueEventArgs<IListUIItem<T>> e)
        {
            // The index is read on the source thread and applied later to the owner list. It only
            // matches if the inserts and removals queued earlier have already run.
            this.AsyncItemSelectionChanged(e.Value.Index, e.Value.IsSelected);
        }

        private void Items_ItemsInserted(object sender, RangeEventArgs e)
        {
            this.AsyncAddRange(e.Range);
        }

        private void Items_ItemsRemoved(object sender, RangeEventArgs e)
        {
            this.AsyncRemoveRange(e.Range);
        }

        private void Attach()
        {
            // Attach runs as one work item on the source thread. It takes the snapshot before
            // subscribing, so later source events describe changes relative to that snapshot.
            this.AsyncAddRange(new IntRange(0, this.sourceList.Items.Count));
            this.AsyncSetFocus(this.sourceList.FocusedIndex);
            this.AsyncSelectedItemsChanged();
            this.sourceList.FocusedItemChanged += this.sourceListUI_FocusedItemChanged;
            this.sourceList.FocusAtInvoked += this.sourceListUI_FocusAtInvoked;
            this.sourceList.SelectedItemsChanged += this.sourceListUI_SelectedItemsChanged;
            this.sourceList.ItemSelectionChanged += this.sourceListUI_ItemSelectionChanged;
            this.sourceList.Items.ItemsInserted += this.Items_ItemsInserted;
            this.sourceList.Items.ItemsRemoved += this.Items_ItemsRemoved;
        }

        /// <summary>
        /// Undoes each subscription made in Attach, on the same source thread.
        /// </summary>
        private void Detach()
        {
            this.sourceList.FocusedItemChanged -= this.sourceListUI_FocusedItemChanged;
            this.sourceList.FocusAtInvoked -= this.sourceListUI_FocusAtInvoked;
            this.sourceList.SelectedItemsChanged -= this.sourceListUI_SelectedItemsChanged;
            this.sourceList.ItemSelectionChanged -= this.sourceListUI_ItemSelectionChanged;
            this.sourceList.Items.ItemsInserted -= this.Items_ItemsInserted;
            this.sourceList.Items.ItemsRemoved -= this.Items_ItemsRemoved;
        }

        /// <summary>
        /// Throws when called off the owner thread. Most public members and each wrapper's Index
        /// call it first.
        /// </summary>
        private void CheckAccessOwner()
        {
            if (this.owner.CanAccess == false)
            {
                throw new InvalidOperationException();
            }
        }

        private void AsyncAddRange(IntRange range)
        {
            // Wrappers are built here on the source thread. For example, a range at index 2 of
            // length 3 wraps source items 2, 3 and 4 and inserts them at owner index 2.
            var list = new ListUIItem[range.Length];
            for (int i = 0; i < list.Length; i++)
            {
                list[i] = new ListUIItem(this, this.sourceList.Items[range.Index + i]);
            }

            this.itemsSyncSource.InsertRange(range.Index, list);
            this.owner.QueueWorkAsync(
                () =>
                this.items.InsertRange(range.Index, list));
        }

        private void AsyncRemoveRange(IntRange range)
        {
            // The source-side list is trimmed now; the owner list follows when the queued removal
            // runs.
            this.itemsSyncSource.RemoveRange(range.Index, range.Length);
            this.owner.QueueWorkAsync(
                () =>
                this.items.RemoveRange(range));
        }

        private void AsyncSetFocus(int index)
        {
            this.owner.QueueWorkAsync(
                () => this.SyncSetFocus(index));
        }

        private void AsyncSelectedItemsChanged()
        {
            this.owner.QueueWorkAsync(
                () =>
                {
                    if (this.SelectedItemsChanged != null)
                    {
                        this.SelectedItemsChanged(this, EventArgs.Empty);
                    }
                });
        }

        private void AsyncItemSelectionChanged(int index, bool isSelected)
        {
            this.owner.QueueWorkAsync(
                () =>
                this.items[index].SetSelected(isSelected));
        }

        private void SyncSetFocus(int index)
        {
            // The previous index and item are read before focusedItem changes, so the event can
            // report both states.
            var prevIndex = this.FocusedIndex;
            var prevItem = this.focusedItem;
            // The index refers to the owner list, and -1 clears focus.
            this.focusedItem = index == -1 ? null : this.items[index];
            if (this.FocusedItemChanged != null)
            {
                this.FocusedItemChanged(this, new IndexChangedEventArgs<IListUIItem<T>>(
                    prevIndex, prevItem,
                    this.FocusedIndex, this.FocusedItem));
            }

            // Focus events on the items are raised after the list-wide event, the old item first,
            // then the new one.
            if (prevItem != null)
            {
                prevItem.RaiseIsFocusedChangedEvent();
            }

            if (this.focusedItem != null)
            {
                this.focusedItem.RaiseIsFocusedChangedEvent();
            }
        }
    }
}
