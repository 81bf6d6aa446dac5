/*
 * Draws a row of small outlined markers, one per tab in a UITabs collection, and fills the marker
 * of the active tab. The constructor subscribes to insert, remove and active-tab events. Each of
 * these re-runs UpdateTabs, which grows or shrinks the marker list to the tab count, repaints
 * every fill and then raises TabsMarkUpdated. Dispose detaches the handlers, and a second call
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Diagnostics.CodeAnalysis;
using FrozenLib;
using FrozenLib.Collections;
using O2Lib.Components;

namespace O2Lib.UI.Controls {
	public class UITabsView<TUITab> : UITabsViewBase, IDisposable
		where TUITab : class, IUITab
	{
		#region TabMark

		private class TabMark {
			UITabsView<TUITab> owner;
			Shape shape;
			public TabMark(UITabsView<TUITab> owner, int index) {
				int w = owner.size - 1;
				// The half-pixel offset puts 1-pixel strokes on pixel centres, so they render
				// crisply instead of spreading across two pixel rows.
				double x = 0.5, y = 0.5;
				this.owner = owner;

				if (index == 0) {
					var p = new Polygon();
					p.Points.Add(new Point(x, y));
					p.Points.Add(new Point(x + w, y));
					p.Points.Add(new Point(x + w, y + w));
					p.Points.Add(new Point(x, y + w));

					p.Points.Freeze();
					this.shape = p;

				} else {
					double ew = owner.size / 2;
					// Marker 0 is a closed square of side size-1. Later markers are open brackets
					// of width size/2 (integer division), placed after it one pixel apart. With
					// size 16: w=15 and ew=8, so marker 1 starts at x=16.5 and marker 2 at 25.5.
					x += (w + 1) + (ew + 1) * (index - 1);
					var p = new Polyline();
					p.Points.Add(new Point(x + 0.5, y));
					p.Points.Add(new Point(x + ew, y));
					p.Points.Add(new Point(x + ew, y + w));
					p.Points.Add(new Point(x + 0.5, y + w));

					p.Points.Freeze();
					this.shape = p;
				}

				shape.StrokeThickness = 1;
				shape.Stroke = SystemColors.HighlightBrush;
				owner.layoutRoot.Children.Add(shape);
			}
			public void SetActive(bool value) {
				if (value) {
					shape.Fill = SystemColors.HighlightBrush;
				} else {
					shape.Fill = SystemColors.WindowBrush;
				}
			}

			public void Remove() {
				owner.layoutRoot.Children.Remove(shape);
			}
		}
		#endregion

		UITabs<TUITab> tabs;
		int size;
		List<TabMark> tabMarks = new List<TabMark>();

		public event EventHandler TabsMarkUpdated;

		public UITabsView(UITabs<TUITab> tabs, int size) {
			if (tabs == null) throw new ArgumentNullException("tabs");
			if (size <= 0) throw new ArgumentOutOfRangeException("size");

			this.tabs = tabs;
			this.size = size;

			this.Height = size;

			tabs.Tabs.ItemsInserted += Tabs_Changed;
			tabs.Tabs.ItemsRemoved += Tabs_Changed;
			tabs.ActiveTabChanged += Tabs_Changed;

			UpdateTabs();
		}

		public void Dispose() {
			if (tabs == null) return;

			tabs.Tabs.ItemsInserted -= Tabs_Changed;
			tabs.Tabs.ItemsRemoved -= Tabs_Changed;
			tabs.ActiveTabChanged -= Tabs_Changed;

			tabs = null;
		}

		private void Tabs_Changed(object sender, EventArgs args) {
			UpdateTabs();
		}

		private void UpdateTabs() {
			while (tabMarks.Count < tabs.Tabs.Count) tabMarks.Add(new TabMark(this, tabMarks.Count));
			while (tabMarks.Count > tabs.Tabs.Count) {
				tabMarks[tabMarks.Count - 1].Remove();
				tabMarks.RemoveAt(tabMarks.Count - 1);
			}

			for (int i = 0; i < tabs.Tabs.Count; i++) {
				// ActiveTabIndex outside 0..Count-1 leaves every marker unfilled.
				tabMarks[i].SetActive(i == tabs.ActiveTabIndex);
			}

			if (TabsMarkUpdated != null) TabsMarkUpdated(this, EventArgs.Empty);
		}
	}
}
