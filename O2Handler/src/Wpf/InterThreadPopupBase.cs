/*
 * Holds the core state of a popup window that lives on its own WPF thread while following an owner
 * window on the owner's main thread.
 */
using System;
using System.Windows;

namespace O2Handler.Wpf
{
	public abstract partial class InterThreadPopupBase<TPopupWindow> : IDisposable where TPopupWindow : Window
	{
		protected InterThreadPopupBase(Window owner, FrozenLib.Threading.IMainThread ownerThread)
		{
			if( owner == null ) { throw new ArgumentNullException("owner"); }
			if( ownerThread == null ) { throw new ArgumentNullException("ownerThread"); }

			this.owner = owner;
			this.ownerThread = ownerThread;
		}

		protected FrozenLib.Threading.IMainThread OwnerThread => this.ownerThread;

		protected Window Owner => this.owner;
		protected FrozenLib.Threading.WpfThread PopupThread => this.popupThread;
		protected TPopupWindow Popup => this.popup;
		
		protected abstract TPopupWindow CreatePopupWindow();

		private Window owner;
		private FrozenLib.Threading.IMainThread ownerThread;

		/// <summary>
		/// popup and popupThread stay null until Init runs; popupThread and ownerThread are cleared
		/// during teardown under lockKey, and popupIsClosed records whether the popup closed
		/// itself.
		/// </summary>
		private TPopupWindow popup;
		private FrozenLib.Threading.WpfThread popupThread;

		private bool popupIsClosed;

		private readonly object lockKey = new object();
	}
}
