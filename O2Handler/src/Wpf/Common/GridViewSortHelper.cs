using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;

namespace O2Handler.Wpf.Common
{
	/// <summary>
	/// Adds click-to-sort to a GridView ListView. Each column names its sort property through the
	/// attached Sort property. Clicking a header sorts the default collection view by that column
	/// and swaps header templates to show the direction.
	/// </summary>
	public class GridViewSortHelper
	{
		/// <summary>
		/// Holds the property path a column sorts by. A column without one can still be clicked,
		/// but its click clears sorting.
		/// </summary>
		public static readonly   DependencyProperty SortProperty = DependencyProperty.Register("Sort", typeof(string), typeof(GridViewSortHelper));

		public static string GetSort(DependencyObject d)              { return (string)d.GetValue(SortProperty); }
		public static void   SetSort(DependencyObject d, string value){ d.SetValue(SortProperty, value); }

		// --------------------------

		private readonly ListView              listView;
		private readonly GridView              gridView;

		private readonly DataTemplate          template_None;
		private readonly DataTemplate          template_Ascending;
		private readonly DataTemplate          template_Descending;

		private GridViewColumn                 sortColumn;
		private ListSortDirection              sortDirection;

		public GridViewSortHelper(ListView listView)
		{
			if (listView == null) { throw new ArgumentNullException("listView"); }

			this.listView = listView;
			// The list view must use a GridView, and the three templates must be findable from it,
			// or construction throws.
			gridView = (GridView)listView.View;

			template_None       = (DataTemplate)listView.FindResource("GridViewSortHelper_None");
			template_Ascending  = (DataTemplate)listView.FindResource("GridViewSortHelper_Ascending");
			template_Descending = (DataTemplate)listView.FindResource("GridViewSortHelper_Descending");

			foreach (GridViewColumn column in gridView.Columns)
			{
				column.HeaderTemplate = template_None;
			}

			// Header clicks bubble up as ButtonBase.Click, so one handler on the list covers every
			// header.
			listView.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(listView_ColumnHeaderClick));
		}

		private void listView_ColumnHeaderClick(object sender, RoutedEventArgs e)
		{
			var header = e.OriginalSource as GridViewColumnHeader;
			// Other buttons inside the list also raise Click, so only column headers are handled;
			// the filler header right of the last column has no column.
			if (header == null || header.Column == null) { return; }

			var column = header.Column;
			// Clicking the current sort column toggles direction. Another column resets the old
			// header to the unsorted template and starts ascending.
			if (sortColumn == column)
			{
				// 昇順と降順
				if (sortDirection == ListSortDirection.Ascending)
				{
					sortDirection = ListSortDirection.Descending;
				}
				else
				{
					sortDirection = ListSortDirection.Ascending;
				}
			}
			else
			{
				if (sortColumn != null)
				{
					sortColumn.HeaderTemplate = template_None;
				}
				sortDirection = ListSortDirection.Ascending;
				sortColumn = column;
			}

			// テンプレートを設定
			if (sortDirection == ListSortDirection.Ascending)
			{
				column.HeaderTemplate = template_Ascending;
			}
			else
			{
				column.HeaderTemplate = template_Descending;
			}

			// ソートを設定
			var view = CollectionViewSource.GetDefaultView(listView.ItemsSource);
			var sort = GetSort(column);
			// DeferRefresh batches the clear and the add so the view refreshes once. Only one sort
			// description is ever active.
			using (view.DeferRefresh())
			{
				view.SortDescriptions.Clear();
				if (sort != null)
				{
					view.SortDescriptions.Add(new SortDescription(sort, sortDirection));
				}
			}
		}
	}
}
