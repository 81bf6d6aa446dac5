/*
 * Shows a borderless preview for the current target node, placed so that its bottom edge sits at a
 * base point. Setting Target cancels any pending UI load, clears the current UI and starts an
 * asynchronous query for a preview UI. When the query returns a UI, AttachUI installs it and
 * positions the window. The UI decides the horizontal position. The vertical position comes from
 * the window's height. Close requests are refused, so the window stays open.
 */
using System;
using System.Windows;
using O2Lib;
using O2Lib.Components;
using O2Lib.ObjectModel;
using FrozenLib;
using FrozenLib.Threading;
using FrozenLib.Collections;
using O2Lib.Threading;
using FrozenLib.Windows.Shell;

namespace O2Handler.Wpf
{
	public partial class FolderPerviewWindow : Window
	{
		private readonly FrozenLib.Model.UIModel.IListUI<FinderResult> results;
		/// <summary>
		/// Starts as the empty node so Target is never null.
		/// </summary>
		private INode target = EmptyNode.GetInstance();
		private readonly O2Handler.Components.UIThreadResources resources;
		private readonly O2Handler.Components.FolderPreviewUIProvider uiProvider;

		private Point baseLocation = new Point(0, 0);

		private IFolderPreviewUI ui;
		/// <summary>
		/// Holds the pending UI query so that a new target can cancel it. It is cleared once a UI
		/// has been attached.
		/// </summary>
		private ICancelable uiLoad;
		public FolderPerviewWindow(FrozenLib.Model.UIModel.IListUI<FinderResult> results)
		{
			if (results == null)
				throw new ArgumentNullException("results");

			this.results = results;
			this.resources = O2Handler.Components.UIThreadResources.GetCurrent();
			this.uiProvider = new O2Handler.Components.FolderPreviewUIProvider(resources.BG, resources.Resolver);

			this.InitializeComponent();

			this.SizeChanged += new SizeChangedEventHandler(this_SizeChanged);
			this.Closing += new System.ComponentModel.CancelEventHandler(this_Closing);
		}

		public INode Target
		{
			get { return this.target; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("target");
				// Detaching first stops a slow query for an earlier target from replacing the UI
				// for this one.
				DetachUI();
				target = value;
				uiLoad = uiProvider.Query(value, AttachUI);
			}
		}

		public void SetBaseLocation(Point point)
		{
			if (double.IsNaN(point.X) || double.IsNaN(point.Y))
				throw new ArgumentOutOfRangeException("point");
			baseLocation = point;
			UpdateBaseLocation();
			UpdateBounds();
		}

		private void this_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateBounds();
		}

		private void this_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true; // キャンセル
		}

		private void AttachUI(IFolderPreviewUI value)
		{
			// A null result leaves the window empty.
			if (value == null)
				return;
			uiLoad = null;
			this.ui = value;
			// The UI is given the target and the shared result list before it becomes the window
			// content.
			this.ui.SetTarget(target, results);
			this.root.Content = ui;
			UpdateBaseLocation();
			UpdateBounds();
		}

		private void DetachUI()
		{
			if (uiLoad != null)
			{
				uiLoad.Cancel();
				uiLoad = null;
			}
			if (ui == null)
				return;
			ui.Clear();
			ui = null;
			this.root.Content = null;
		}

		private void UpdateBaseLocation()
		{
			if (ui == null)
				return;
			// The UI places itself from the base point and returns the left edge for the window.
			Left = ui.SetBaseLocation(this.baseLocation);
		}

		private void UpdateBounds()
		{
			// Keeps the bottom edge at the base Y. For example, a base Y of 300 and a height of
			// 120 give Top 180. It runs again on every size change.
			Top = baseLocation.Y - ActualHeight;
		}
	}
}
