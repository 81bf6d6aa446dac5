/*
 * Shows a live DWM thumbnail of another window, given by hWnd, inside this control's area of its
 * host window. Loading the control creates the thumbnail and sizes the control from the source
 * size adjusted to bounds; unloading disposes it. Each layout pass and each opacity change pushes
 * the control's current position, size and opacity into the thumbnail, while SetFocusedLevel
 * resizes the control between its inactive and active sizes. IsExists follows whether desktop
 * composition is on, and a composition change rebuilds the thumbnail.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using FrozenLib.Windows.Win32;
using System.Windows.Media.Animation;

namespace O2Handler.Wpf.PreviewUIs
{
	public partial class DwmThumbnailUI : INodePreviewUI
	{
		private readonly NodePreviewUISize bounds;
		private NodePreviewUISize size = new NodePreviewUISize();
		private Window? window;
		private IntPtr hWnd;
		private DwmThumbnail? thumbnail;
		private double focusedLevel;
		private double opacity;
		private bool isExists;
		
		
		public DwmThumbnailUI(
			IntPtr hWnd,
			NodePreviewUISize bounds)
		{
			this.InitializeComponent();
			this.bounds = bounds;
			this.hWnd = hWnd;
			this.Loaded += this_Loaded;
			this.Unloaded += this_Unloaded;
			this.LayoutUpdated += this_LayoutUpdated;
			// Set before any handler can be attached, so this initial value raises no
			// IsExistsChanged.
			this.IsExists = DwmApi.IsCompositionEnabled;
		}
		
		
		public bool IsExists
		{
			get => this.isExists;
			set
			{
				if (this.isExists == value) return;
				this.isExists = value;
				this.IsExistsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public event EventHandler? IsExistsChanged;
		public double InactiveWidth => size.Inactive.Width;
		public void SetFocusedLevel(
			double value)
		{
			focusedLevel = value;
			UpdateControlSize();
		}
		public void SetOpacity(
			double value)
		{
			opacity = value;
			UpdateThumbnail();
		}
		
		
		private void this_LayoutUpdated(
			object? sender,
			EventArgs e)
		{
			UpdateThumbnail();
		}
		private void this_Loaded(
			object sender,
			RoutedEventArgs e)
		{
			TryLoad();
			// Subscribed only while loaded and removed on unload, so the static event does not
			// keep this control referenced after it leaves the tree.
			DwmApi.IsCompositionEnabledChanged += DwmApi_IsCompositionEnabledChanged;
		}
		private void this_Unloaded(
			object sender,
			RoutedEventArgs e)
		{
			DwmApi.IsCompositionEnabledChanged -= DwmApi_IsCompositionEnabledChanged;
			TryUnload();
		}
		private void DwmApi_IsCompositionEnabledChanged(
			object? sender,
			EventArgs e)
		{
			this.IsExists = DwmApi.IsCompositionEnabled;
			TryUnload();
			TryLoad();
		}
		private void TryLoad()
		{
			window = Window.GetWindow(this);
			// Needs a host window, a loaded control and composition; otherwise no thumbnail exists
			// and UpdateThumbnail returns at once.
			if ((this.window != null) && this.IsLoaded && DwmApi.IsCompositionEnabled)
			{
				try
				{
					var windowHelper = new WindowInteropHelper(window);
					thumbnail = new DwmThumbnail(windowHelper.Handle, hWnd);
					size = bounds.Adjust(thumbnail.ThumbnailSourceSize.ToSize());
					UpdateControlSize();
				}
				catch
				{
				}
			}
		}
		private void TryUnload()
		{
			if (thumbnail != null)
			{
				thumbnail.Dispose();
				thumbnail = null;
			}
		}
		private void UpdateControlSize()
		{
			var size = new Int32Size(this.size.GetSize(focusedLevel));
			this.Width = size.Width;
			this.Height = size.Height;
		}
		private void UpdateThumbnail()
		{
			if (thumbnail == null) return;
			try
			{
				// The control's top-left corner in window DIPs plus its actual size gives the
				// destination rectangle inside the host window.
				var windowRectDIPs = this.TranslatePoint(new Point(0, 0), window);
				var properties = new DwmThumbnail.Properties();
				properties.Visible = true;
				properties.Opacity = opacity;
				properties.RectDestination = RECT.FromInnerOf(new Rect(
					windowRectDIPs,
					new Size(this.ActualWidth, this.ActualHeight)));
				thumbnail.Update(properties);
			}
			catch
			{
			}
		}
	}
}
