/*
 * Runs the folder preview window on its own popup thread, owned by a window on the main thread.
 * The constructor subscribes to target and owner-location changes and sends the initial state.
 * Each change reads its values on the owner thread, then queues a delegate that applies them to
 * the popup window. The popup window is created on its own thread. It reads the owner's result
 * list through an asynchronous proxy. The popup thread's UI resources are released when that
 * thread is disposed.
 */
using System;
using System.Windows;
using O2Lib;
using O2Lib.Components;
using O2Lib.ObjectModel;

namespace O2Handler.Wpf
{
	internal class FolderPreviewWindowThread : InterThreadPopupBase<FolderPerviewWindow>
	{
		private readonly Program program;
		private readonly BindOpCmdLineTabsLogic logic;
		private AsyncListUIProxy<FinderResult> results;

		public FolderPreviewWindowThread(Program program, BindOpCmdLineTabsLogic logic, Window owner)
			: base(owner, program.MainThread)
		{
			if (logic == null)
				throw new ArgumentNullException("logic");

			this.program = program;
			this.logic = logic;

			Init();

			logic.TargetChanged += new EventHandler(logic_TargetChanged);
			Owner.LocationChanged += new EventHandler(Owner_LocationChanged);

			QueryUpdateBaseLocation();
			QueryUpdateTarget();
			QueryUpdatePopupVisibility();
		}

		protected override FolderPerviewWindow CreatePopupWindow()
		{
			// UI resources are allocated for the popup thread before the window is built, because
			// the window's constructor reads them for the current thread.
			O2Handler.Components.UIThreadResources.Allocate(program, PopupThread);
			PopupThread.Disposed += new EventHandler(PopupThread_Disposed);
			// The proxy relays the owner thread's list UI to the popup thread, so the popup never
			// reads the owner's list directly.
			results = new AsyncListUIProxy<FinderResult>(PopupThread, OwnerThread, logic.ListUI);
			return new FolderPerviewWindow(results);
		}

		protected override void OnDisposedInOwner()
		{
			// Detaches from the owner-side events, so neither the logic nor the owner window keeps
			// calling into this object.
			logic.TargetChanged -= new EventHandler(logic_TargetChanged);
			Owner.LocationChanged -= new EventHandler(Owner_LocationChanged);
		}

		private void PopupThread_Disposed(object sender, EventArgs e)
		{
			O2Handler.Components.UIThreadResources.Free();
		}

		private void Owner_LocationChanged(object sender, EventArgs e)
		{
			QueryUpdateBaseLocation();
		}

		private void logic_TargetChanged(object sender, EventArgs e)
		{
			QueryUpdateTarget();
		}

		private void QueryUpdateTarget()
		{
			// The target is read on the owner thread. Only the captured value crosses to the popup
			// thread.
			var target = logic.Target;
			QueueWorkOwnerToPopup(new Action(() => { Popup.Target = target; }));
		}

		private void QueryUpdateBaseLocation()
		{
			var location = new Point(Owner.Left, Owner.Top);
			// A location that is not yet known is skipped, because the window's SetBaseLocation
			// throws on NaN coordinates.
			if (double.IsNaN(location.X) || double.IsNaN(location.Y))
				return;
			QueueWorkOwnerToPopup(new Action(() => { Popup.SetBaseLocation(location); }));
		}
	}
}
