/*
 * Creates the popup on a new WPF thread, then mirrors the owner's visibility and activation onto
 * it and tears both sides down together. Work crosses threads only through the two queue methods,
 * which drop work once the target thread reference has been cleared. Dispose runs when the owner
 * closes or when called directly, and the popup thread's Disposed handler closes the popup.
 */
using System;
using System.Windows;
using FrozenLib.Threading;

namespace O2Handler.Wpf
{
	public abstract partial class InterThreadPopupBase<TPopupWindow> : IDisposable where TPopupWindow : Window
	{
		protected void Init()
		{
			this.popupThread = FrozenLib.Threading.WpfThread.Create();

			var popupCreated = new System.Threading.AutoResetEvent(false);

			this.popupThread.QueueWorkAsync(() =>
			{
				// ポップアップ作成
				this.popup = CreatePopupWindow();
				this.popup.Visibility = Visibility.Hidden;

				// タスクバーに表示されないようにオーナーを無視
				HiddenOwnerWindow.Attach(this.popup);

				// オーナーと連動
				this.popup.Closed += this.popup_Closed;
				this.popup.Activated += this.popup_Activated;

				// 終了するとき閉じてもらう
				this.popupThread.Disposed += this.popupThread_Disposed;
				popupCreated.Set();
			});

			// Blocks until the popup exists, because the owner handlers hooked next dereference
			// this.popup.
			popupCreated.WaitOne();

			this.owner.Closed += this.owner_Closed;

			// オーナーに連動してポップアップを表示したり隠したりする
			this.owner.Activated += this.owner_Activated;
			this.owner.Deactivated += this.owner_Deactivated;
			this.owner.IsVisibleChanged += this.owner_IsVisibleChanged;
		}

		public void Dispose()
		{
			// ownerThread doubles as the disposed flag, so a second call, such as one from
			// owner_Closed, returns early.
			if( this.ownerThread == null ) { return; }
			this.popupThread.Shutdown();

			lock( this.lockKey )
			{
				this.ownerThread = null;
			}

			OnDisposedInOwner();

			this.owner.Closed -= this.owner_Closed;

			this.owner.Activated -= this.owner_Activated;
			this.owner.Deactivated -= this.owner_Deactivated;
			this.owner.IsVisibleChanged -= this.owner_IsVisibleChanged;
		}

		protected void QueueWorkOwnerToPopup( Action work)
		{
			if( work == null ) { throw new ArgumentNullException("work"); }

			// The thread is checked when the work is queued and again when it runs, since teardown
			// can clear it in between.
			lock( this.lockKey )
			{
				if( this.popupThread == null ) { return; }
				this.popupThread.QueueWorkAsync( () =>
				{
					if( this.popupThread == null ) { return; }
					work();
				});
			}
		}

		protected void QueueWorkPopupToOwner( Action work )
		{
			if( work == null ) { throw new ArgumentNullException("work"); }

			lock( this.lockKey )
			{
				if( this.ownerThread == null ) { return; }
				this.ownerThread.QueueWorkAsync( () =>
				{
					if( this.ownerThread == null ) { return; }
					work();
				});
			}
		}

		private void owner_Activated(object sender, EventArgs e)
		{
			QueryUpdatePopupVisibility();
		}

		private void owner_Deactivated(object sender, EventArgs e)
		{
			QueryUpdatePopupVisibility();
		}

		private void owner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			QueryUpdatePopupVisibility();
		}

		private void owner_Closed(object sender, EventArgs e)
		{
			Dispose();
		}

		private void popup_Closed(object sender, EventArgs e)
		{
			this.popupIsClosed = true;
		}

		private void popup_Activated(object sender, EventArgs e)
		{
			QueueWorkPopupToOwner(() =>
			{
				this.owner.Activate();
			});
		}

		private void popupThread_Disposed(object sender, EventArgs e)
		{
			this.popup.Activated -= this.popup_Activated;
			if( !this.popupIsClosed ) { this.popup.Close(); }

			lock( this.lockKey )
			{
				this.popupThread = null;
			}
		}

		protected void QueryUpdatePopupVisibility()
		{
			// Owner state is read on the owner thread before queuing, because the window is bound
			// to that thread.
			var isVisible = this.owner.IsVisible;
			var isActive = this.owner.IsActive;

			QueueWorkOwnerToPopup( () =>
			{
				// The popup is shown and kept topmost only while the owner is visible and either
				// it or the popup is active; for example, a visible, inactive owner with focus
				// inside the popup keeps it shown, and a hidden owner hides it regardless.
				isActive = isActive || this.popup.IsKeyboardFocusWithin;
				var value = isActive && isVisible;

				this.popup.Topmost = value;
				this.popup.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			});
		}

		protected virtual void OnDisposedInOwner() { }
	}
}
