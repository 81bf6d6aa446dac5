/*
 * Makes a ListView into a drag source. A left-button press over an item records where it happened
 * and which items to drag. Once the mouse moves past the system drag distance with the button
 * still down, the helper puts that set back as the selection, asks the subclass for the data and
 * starts a blocking drag. IsDrag stays true only while that drag call runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using O2Lib.UI;

namespace O2Handler.Wpf.Common {
	abstract class ListViewDropSourceHelperBase {
		private readonly ListView listView;

		private bool isDragReady;
		private bool isDrag;
		private Point dragOrigin;
		/// <summary>
		/// A snapshot taken at press time; a move made without a ready, pressed drag throws it
		/// away.
		/// </summary>
		private object[] savedSelectedItems;

		public ListViewDropSourceHelperBase(ListView listView) {
			if (listView == null) throw new ArgumentNullException("listView");
			this.listView = listView;

			listView.PreviewMouseMove += new MouseEventHandler(listView_PreviewMouseMove);
			listView.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(listView_PreviewMouseLeftButtonDown);
		}
		public bool IsDrag {
			get { return isDrag; }
		}

		private void listView_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
			if (isDragReady && e.LeftButton == MouseButtonState.Pressed) {
				var mousePoint = Mouse.GetPosition(null);
				var move = mousePoint - dragOrigin;
				// The drag starts once either axis goes past the system minimum, so a small jitter
				// while clicking doesn't start one.
				if (Math.Abs(move.X) > SystemParameters.MinimumHorizontalDragDistance
					|| Math.Abs(move.Y) > SystemParameters.MinimumVerticalDragDistance) {
					// Cleared before dragging so that one press starts at most one drag.
					isDragReady = false;
					// なんか失敗するときがあるのでtry
					try { DoDragDrop(); } catch { }
				}
			} else {
				savedSelectedItems = null;
			}
		}

		protected abstract IDataObject GetDataObject();

		private void listView_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			isDragReady = false;
			if (!O2ControlUtility.CanDoDragDrop(listView)) return;
			dragOrigin = Mouse.GetPosition(null);

			int overIndex = GetMouseOverIndex();
			if (overIndex == -1) return;

			object mouseOverItem = listView.Items[overIndex];
			// Pressing an item that is already selected drags the whole selection; with three
			// selected, all three go. Pressing an unselected item drags only that item.
			if (listView.SelectedItems.Contains(mouseOverItem))
				savedSelectedItems = listView.SelectedItems.Cast<object>().ToArray();
			else
				savedSelectedItems = new[] { mouseOverItem };

			isDragReady = true;
		}

		/// <summary>
		/// A linear scan that gives -1 when no container is hovered or while containers are still
		/// being generated. Items with no generated container are skipped.
		/// </summary>
		private int GetMouseOverIndex() {
			for (int i = 0; i < listView.Items.Count; i++) {
				IInputElement element = GetListViewItem(i);
				if (element != null) {
					if (element.IsMouseOver) {
						return i;
					}
				}
			}
			return -1;
		}

		private IInputElement GetListViewItem(int index) {
			if (listView.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) return null;
			var item = listView.ItemContainerGenerator.ContainerFromIndex(index);
			return item as IInputElement;
		}

		private void DoDragDrop() {
			// せっかく保持したのに一端ドラッグで選択が解除されるので帰る
			if (savedSelectedItems != null) {
				listView.SelectedItems.Clear();
				foreach (object item in savedSelectedItems)
					listView.SelectedItems.Add(item);
				savedSelectedItems = null;
			}

			// A null data object cancels the drag without ever setting isDrag.
			IDataObject data = GetDataObject();
			if (data == null) return;
			// This is true for the length of the blocking DoDragDrop call and reset in finally
			// even if it throws. CmdLineWindow reads it to refuse its own drops.
			isDrag = true;
			try {
				DragDrop.DoDragDrop(listView, data,
					DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
			} finally {
				isDrag = false;
			}
		}
	}
}
