/*
 * Mirrors a tree of notifying sets in a TreeView. Each value becomes a TreeViewItem tagged with
 * that value, whose children follow the set returned by ToSubItems. Entries added to or removed
 * from a set add or remove items. A value-to-item table serves selection and removal, so a value
 * can appear only once, since Dictionary.Add throws on a duplicate key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Handler.Wpf
{
	public abstract class UILogic_NotifySet_TreeView<T> :
		IDisposable
		where T : class
	{
		#region Fields & Properties

		readonly TreeView treeView;

		readonly NotifySetRef<T> roots = new NotifySetRef<T>();
		readonly Dictionary<T, TreeViewItem> table = new Dictionary<T, TreeViewItem>();
		// Each item follows its sub-items through its own ref, cleared when the item leaves the
		// tree, so a value shown again (a folder moved) is not followed twice.
		readonly Dictionary<T, NotifySetRef<T>> subItems = new Dictionary<T, NotifySetRef<T>>();

		protected abstract object ToHeader(T value);
		protected abstract INotifySet<T> ToSubItems(T value);

		#endregion

		protected UILogic_NotifySet_TreeView(TreeView treeView)
		{
			if (treeView == null) {
				throw new ArgumentNullException("treeView");
			}
			this.treeView = treeView;

			Attach(treeView.Items, roots);
		}
		/// <summary>
		/// Releasing the roots removes every item, and with them the handlers on sub-item sets.
		/// </summary>
		public void Dispose()
		{
			roots.ClearSource();
		}

		protected void SetRoots(INotifySet<T> value)
		{
			roots.Source = value;
		}

		/// <summary>
		/// The getter returns null when nothing is selected; the setter throws KeyNotFoundException
		/// for a value not in the tree.
		/// </summary>
		public T SelectedItem
		{
			get
			{
				TreeViewItem item = (TreeViewItem)treeView.SelectedItem;
				if (item == null) {
					return null;
				}
				return (T)item.Tag;
			}
			set
			{
				table[value].IsSelected = true;
			}
		}

		#region Methods

		/// <summary>
		/// The item is registered in the table before its sub-items are attached, and its children
		/// are built immediately from the current sub-set.
		/// </summary>
		TreeViewItem ToTreeViewItem(T value)
		{
			TreeViewItem item = new TreeViewItem();
			item.Tag = value;
			table.Add(value, item);

			item.Header = ToHeader(value);
			var sub = new NotifySetRef<T>();
			subItems.Add(value, sub);
			Attach(item.Items, sub);
			sub.Source = ToSubItems(value);

			return item;
		}

		/// <summary>
		/// Subscribes before filling from the current contents; a removal looks up its item by
		/// value in the table.
		/// </summary>
		void Attach(ItemCollection items, INotifySet<T> source)
		{
			source.Added +=
				(sender, e) =>
				{
					items.Add(ToTreeViewItem(e.Value));
				};
			source.Removed +=
				(sender, e) =>
				{
					RemoveNode(items, table[e.Value]);
				};
			foreach (T i in source) {
				items.Add(ToTreeViewItem(i));
			}
		}

		/// <summary>
		/// Releases and drops the item's sub-set ref, then removes any remaining child items
		/// depth-first. It walks a copy of the child list because removal changes that list.
		/// Finally it unregisters the item and detaches it from its parent collection.
		/// </summary>
		void RemoveNode(ItemCollection items, TreeViewItem item)
		{
			subItems[(T)item.Tag].ClearSource();
			subItems.Remove((T)item.Tag);
			foreach (TreeViewItem i in item.Items.Cast<TreeViewItem>().ToArray()) {
				RemoveNode(item.Items, i);
			}

			table.Remove((T)item.Tag);
			items.Remove(item);
		}

		#endregion
	}
}
