// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace FrozenLib.Wpf
{
	public static class LabelUtility
	{
		/// <summary>
		/// Gives every Label under root that has no Target the element that follows it in its
		/// panel, so the label's access key (_F) moves the focus there. Labels with a Target, set
		/// or bound, are left alone.
		/// </summary>
		public static void ApplyTarget(this DependencyObject root)
		{
			var panel = root as Panel;
			if (panel != null)
			{
				var children = panel.Children;
				for (int i = 0; i + 1 < children.Count; i++)
				{
					var label = children[i] as Label;
					if (label != null && label.Target == null && !BindingOperations.IsDataBound(label, Label.TargetProperty))
						label.Target = children[i + 1];
				}
			}
			foreach (object child in LogicalTreeHelper.GetChildren(root))
			{
				var d = child as DependencyObject;
				if (d != null)
					ApplyTarget(d);
			}
		}
	}

	public static class MenuUtility
	{
		/// <summary>
		/// Takes the menu out of the Tab order; it stays reachable through Alt and its access keys.
		/// </summary>
		public static void SetNoTabStop(Menu menu)
		{
			menu.IsTabStop = false;
			KeyboardNavigation.SetTabNavigation(menu, KeyboardNavigationMode.None);
		}
	}

	public static class TreeViewUtility
	{
		/// <summary>
		/// Expands every parent of the item and scrolls it into view.
		/// </summary>
		public static void EnsureVisibleItem(TreeViewItem item)
		{
			for (var parent = ItemsControl.ItemsControlFromItemContainer(item) as TreeViewItem;
				parent != null;
				parent = ItemsControl.ItemsControlFromItemContainer(parent) as TreeViewItem)
			{
				parent.IsExpanded = true;
			}
			item.BringIntoView();
		}
	}

	public static class BindingUtility
	{
		/// <summary>
		/// Writes the pending values of every two-way or one-way-to-source binding under root back
		/// to their sources, for example a TextBox whose binding updates on LostFocus.
		/// </summary>
		public static void UpdateBindingSource(this DependencyObject root)
		{
			var e = root.GetLocalValueEnumerator();
			while (e.MoveNext())
			{
				var expression = BindingOperations.GetBindingExpression(root, e.Current.Property);
				if (expression == null)
					continue;
				var mode = expression.ParentBinding.Mode;
				if (mode == BindingMode.Default)
				{
					var metadata = e.Current.Property.GetMetadata(root) as FrameworkPropertyMetadata;
					mode = metadata != null && metadata.BindsTwoWayByDefault ? BindingMode.TwoWay : BindingMode.OneWay;
				}
				if (mode == BindingMode.TwoWay || mode == BindingMode.OneWayToSource)
					expression.UpdateSource();
			}
			foreach (object child in LogicalTreeHelper.GetChildren(root))
			{
				var d = child as DependencyObject;
				if (d != null)
					UpdateBindingSource(d);
			}
		}
	}
}
