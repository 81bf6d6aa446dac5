/*
 * Lays out a horizontal strip of node preview boxes around a focused item. Finder results pass
 * through a viewport, then a spacing list that inserts null gaps, then a synced list that makes a
 * spacing box or a preview box for each entry. Boxes before the focused index sit in the left
 * panel and the rest in the right panel. Moving focus shifts boxes between the panels and animates
 * the X offset back to zero. That offset sets the left column width and, together with box widths,
 * drives opacity fading beyond the show width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using FrozenLib;
using FrozenLib.Model;
using FrozenLib.Model.UIModel;
using O2Handler.Components;
using O2Handler.Configs;
using O2Handler.Wpf.PreviewUIs.UIBoxes;
using O2Lib;
using O2Lib.Components;

namespace O2Handler.Wpf.PreviewUIs
{
	/// <summary>
	/// NodesPreviewControl.xaml の相互作用ロジック
	/// </summary>
	public partial class NodesPreviewControl : UserControl, IFolderPreviewUI
	{
		#region Fields & Properties

		readonly ListUIRef<O2Lib.FinderResult> results = new ListUIRef<FinderResult>();
		readonly IFocusedList<IUIBox> uiBoxes;
		public NodePreviewUIProvider UIProvider
		{
			get
			{
				return uiProvider;
			}
		}
		NodePreviewUIProvider uiProvider;

		NodePreviewControlConfig config = new NodePreviewControlConfig();

		#region Propety to window width adjustment
		/// <summary>
		/// Xオフセットを取得・設定します
		/// </summary>
		public double XOffset
		{
			get
			{
				return (Double)GetValue(XOffsetProperty);
			}
			set
			{
				SetValue(XOffsetProperty, value);
			}
		}
		/// <summary>
		/// Xオフセットの依存関係プロパティを登録します
		/// </summary>
		public static readonly DependencyProperty XOffsetProperty = DependencyProperty.Register(
			"XOffset", typeof(Double), typeof(NodesPreviewControl),
			new PropertyMetadata((Double)0, OnXOffsetChanged)
		);
		static void OnXOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NodesPreviewControl control = (NodesPreviewControl)d;
			control.UpdateColumnSize();
		}
		#endregion

		/// <summary>
		/// xBase is the X given to SetBaseLocation. xOrigin is xBase capped at show width plus fade
		/// width, and is the left column width before XOffset is added.
		/// </summary>
		double xBase;
		double xOrigin;

		#endregion

		public NodesPreviewControl()
		{
			InitializeComponent();

			UIThreadResources resource = UIThreadResources.GetCurrent();
			uiProvider = new NodePreviewUIProvider(
				resource.BG,
				resource.Resolver,
				config.UIArgs
			);

			FocusedListViewport<FinderResult> viewportList = new FocusedListViewport<FinderResult>(results.ToFocusedList());
			SpacingFocusedList<FinderResult, INode> spacingList = new SpacingFocusedList<FinderResult, INode>(viewportList, i => i.Node, () => null);
			uiBoxes = new SyncFocusedList<INode, IUIBox>(
				spacingList,
				CreateUIBox
			);

			uiBoxes.FocusedItemChanged += uiBoxes_FocusedItemChanged;
			uiBoxes.Items.ItemsInserted += Items_ItemsInserted;
			uiBoxes.Items.ItemsRemove += Items_ItemsRemove;
			uiBoxes.Items.ItemsRemoved += Items_ItemsRemoved;

			// The first box is focused and placed in the right panel by hand; the right panel
			// holds the focused box and every box after it.
			IUIBox firstBox = uiBoxes.Items[0];
			firstBox.BoxIsFocused = true;
			panelRights.Children.Add(firstBox.Element);

			UpdateControlSize();
			// The viewport covers the shown count plus the prefetch and cache counts.
			viewportList.ViewRadius = config.ShowCount + config.PrefetchCount + config.CacheCount;
		}

		#region Methods

		/// <summary>
		/// The spacing list yields null for gaps, which become spacing boxes; every other node gets
		/// a preview box.
		/// </summary>
		IUIBox CreateUIBox(INode node)
		{
			if (node == null) {
				return new SpacingUIBox(this);
			} else {
				return new NodePreviewUIBox(this, node);
			}
		}

		/// <summary>
		/// Only the results list is used here; target is not read.
		/// </summary>
		public void SetTarget(INode target, IListUI<FinderResult> results)
		{
			this.results.Source = results;
		}
		public void Clear()
		{
			results.ClearSource();
		}

		#region

		/// <summary>
		/// Boxes landing before the focus go to the left panel at the same index, and others go to
		/// the right panel at an index relative to the focus. The width of the box just before the
		/// range is then split in half with the last inserted box, so a 200-wide left box becomes
		/// 100 and the last new box gets 100.
		/// </summary>
		void Items_ItemsInserted(object sender, RangeEventArgs e)
		{
			StackPanel panel;
			int index;
			if (e.Index < uiBoxes.FocusedIndex) {
				panel = panelLefts;
				index = e.Index;
			} else {
				panel = panelRights;
				index = e.Index - uiBoxes.FocusedIndex;
			}

			for (int i = 0; i < e.Length; i++) {
				IUIBox box = uiBoxes.Items[e.Index + i];
				box.IsUIExistsChanged += box_IsUIExistsChanged;
				box.UIWidthChanged += box_UIWidthChanged;
				panel.Children.Insert(index + i, box.Element);
			}

			IUIBox leftBox = uiBoxes.Items[e.Index - 1];
			double sum = leftBox.UIWidth;
			leftBox.SetUIWidth(sum / 2d);
			uiBoxes.Items[e.Range.End - 1].SetUIWidth(sum / 2d);

			UpdateRequired();
			UpdateOutside();
		}
		/// <summary>
		/// Runs while the boxes are still in the list. Each box is unhooked, taken out of whichever
		/// panel holds it and released from required state. The removed widths are added to the box
		/// just before the range, so the total width stays the same.
		/// </summary>
		void Items_ItemsRemove(object sender, RangeEventArgs e)
		{
			double total = 0.0;
			for (int i = 0; i < e.Length; i++) {
				IUIBox box = uiBoxes.Items[e.Index + i];
				box.IsUIExistsChanged -= box_IsUIExistsChanged;
				box.UIWidthChanged -= box_UIWidthChanged;

				total += box.UIWidth;
				panelLefts.Children.Remove(box.Element);
				panelRights.Children.Remove(box.Element);

				box.SetRequired(false);
			}

			IUIBox leftBox = uiBoxes.Items[e.Index - 1];
			leftBox.SetUIWidth(leftBox.UIWidth + total);
		}
		/// <summary>
		/// Indexes have shifted after removal, so required and outside states are recomputed.
		/// </summary>
		void Items_ItemsRemoved(object sender, RangeEventArgs e)
		{
			UpdateRequired();
			UpdateOutside();
		}
		/// <summary>
		/// Moving focus right moves that many boxes from the front of the right panel to the end of
		/// the left panel and adds their widths to the offset; moving left does the reverse. If
		/// focus goes from 2 to 4 over boxes 120 and 80 wide, the left column starts 200 wider and
		/// then animates back, so the strip slides into place.
		/// </summary>
		void uiBoxes_FocusedItemChanged(object sender, IndexChangedEventArgs<IUIBox> e)
		{
			e.OldValue.BoxIsFocused = false;
			e.NewValue.BoxIsFocused = true;
			double offsetX = XOffset;
			if (e.OldIndex < e.NewIndex) {
				for (int i = e.OldIndex; i < e.NewIndex; i++) {
					UIElement child = panelRights.Children[0];
					panelRights.Children.RemoveAt(0);
					panelLefts.Children.Add(child);

					offsetX += uiBoxes.Items[i].UIWidth;
				}
			} else {
				for (int i = e.OldIndex - 1; i >= e.NewIndex; i--) {
					int index = panelLefts.Children.Count - 1;
					UIElement child = panelLefts.Children[index];
					panelLefts.Children.RemoveAt(index);
					panelRights.Children.Insert(0, child);

					offsetX -= uiBoxes.Items[i].UIWidth;
				}
			}
			XOffsetMoveTo(offsetX);

			UpdateRequired();
		}
		void box_IsUIExistsChanged(object sender, EventArgs e)
		{
			UpdateOutside();
			UpdateOpacity();
		}
		void box_UIWidthChanged(object sender, EventArgs e)
		{
			UpdateOpacity();
		}

		/// <summary>
		/// Setting the value first makes the layout jump at once. The animation then runs from that
		/// value to zero over LayoutDelay and overrides the local value while it runs.
		/// </summary>
		void XOffsetMoveTo(double value)
		{
			XOffset = value;

			DoubleAnimation animation = new DoubleAnimation();
			animation.From = value;
			animation.To = 0;
			animation.Duration = new Duration(config.LayoutDelay);
			BeginAnimation(XOffsetProperty, animation);
		}

		#endregion

		#region update size

		/// <summary>
		/// Returns how far the given X lies past the capped origin; this is zero unless the base
		/// exceeds show width plus fade width.
		/// </summary>
		public double SetBaseLocation(Point location)
		{
			xBase = location.X;
			UpdateControlSize();
			return location.X - xOrigin;
		}

		/// <summary>
		/// The width covers the left column, one active box, and show plus fade width to the right.
		/// </summary>
		void UpdateControlSize()
		{
			xOrigin = Math.Min(xBase, config.ShowWidth + config.FadeWidth);
			Width = xOrigin + config.ActiveSize.Width + config.ShowWidth + config.FadeWidth;
			Height = config.ActiveSize.Height;

			UpdateColumnSize();
			UpdateOpacity();
		}
		void UpdateColumnSize()
		{
			double value = xOrigin + XOffset;
			columnLeft.Width = new GridLength(Math.Max(value, 0));

			UpdateOpacity();
		}
		/// <summary>
		/// Boxes within twice the show plus prefetch count of the focus are required; with 3 and 2
		/// that is 10 boxes on each side.
		/// </summary>
		void UpdateRequired()
		{
			int range = (config.ShowCount + config.PrefetchCount) * 2;
			for (int i = 0; i < uiBoxes.Items.Count; i++) {
				int offset = Math.Abs(i - uiBoxes.FocusedIndex);
				uiBoxes.Items[i].SetRequired(offset <= range);
			}
		}
		/// <summary>
		/// Finds the first and last boxes that have UI and marks every box outside that span as
		/// outside. When no box has UI, the span collapses to the last index, so only that box is
		/// not outside.
		/// </summary>
		void UpdateOutside()
		{
			int startIndex = 0;
			while (startIndex < uiBoxes.Items.Count - 1) {
				if (uiBoxes.Items[startIndex].IsUIExists) {
					break;
				}
				++startIndex;
			}

			int endIndex = uiBoxes.Items.Count - 1;
			while (endIndex > startIndex) {
				if (uiBoxes.Items[endIndex].IsUIExists) {
					break;
				}
				--endIndex;
			}

			for (int i = 0; i < uiBoxes.Items.Count; i++) {
				uiBoxes.Items[i].SetOutside(i < startIndex || endIndex < i);
			}
		}
		/// <summary>
		/// Walks outward from the focus, measuring from the focus edge shifted by XOffset, and
		/// gives each box the lower opacity of its two edges. The focused box is set to 1 first and
		/// then overwritten by the right-hand walk.
		/// </summary>
		void UpdateOpacity()
		{
			// opacity. focusedIndex = 1.0
			uiBoxes.Items[uiBoxes.FocusedIndex].SetOpacity(1.0);

			// Left
			double xOffset = XOffset;
			for (int i = uiBoxes.FocusedIndex - 1; i >= 0; i--) {
				IUIBox box = uiBoxes.Items[i];
				double opacity = XToOpacity(xOffset);
				xOffset -= box.UIWidth;
				opacity = Math.Min(opacity, XToOpacity(xOffset));
				box.SetOpacity(opacity);
			}

			// Right
			xOffset = XOffset;
			for (int i = uiBoxes.FocusedIndex; i < uiBoxes.Items.Count; i++) {
				IUIBox box = uiBoxes.Items[i];
				double opacity = XToOpacity(xOffset);
				xOffset += box.UIWidth;
				opacity = Math.Min(opacity, XToOpacity(xOffset));
				box.SetOpacity(opacity);
			}
		}

		/// <summary>
		/// A positive offset first loses the active spacing; the distance beyond show width then
		/// fades linearly over fade width. With show 100, fade 50 and spacing 0, offset 90 gives 1,
		/// 125 gives 0.5 and 160 gives 0.
		/// </summary>
		double XToOpacity(double offset)
		{
			if (offset > 0) {
				offset = Math.Max(0, offset - config.ActiveSpacing);
			}
			offset = Math.Abs(offset);
			offset -= config.ShowWidth;
			if (offset <= 0) {
				return 1.0;
			}
			if (offset <= config.FadeWidth) {
				return 1.0 - (offset / config.FadeWidth);
			}
			return 0.0;
		}

		#endregion

		#endregion

		public NodePreviewControlConfig Config
		{
			get
			{
				return config;
			}
		}

	}
}
