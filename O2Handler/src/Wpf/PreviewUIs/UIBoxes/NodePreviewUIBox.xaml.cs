/*
 * Holds one node's preview UI in the owner's row of previews and animates how much of it is shown.
 * SetRequired(true) takes the UI from a weak cache or queries owner.UIProvider, which delivers it
 * to SetUI; SetRequired(false) cancels a pending query and moves the UI back into the cache.
 * Setting BoxIsFocused animates FocusedLevel between 0 and 1 over Config.LayoutDelay, and every
 * level change is passed to the UI and sets MinWidth. A right margin of Config.MarginWidth is
 * applied only while the UI exists, and UIWidth reports the width plus that margin.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using FrozenLib;
using FrozenLib.Wpf;
using O2Lib;

namespace O2Handler.Wpf.PreviewUIs.UIBoxes
{
	public partial class NodePreviewUIBox : IUIBox
	{
		public static readonly DependencyProperty FocusedLevelProperty = DependencyProperty.Register(
			"FocusedLevel",
			typeof(double),
			typeof(NodePreviewUIBox),
			new PropertyMetadata(0.0, OnFocusedLevelChanged));
		
		private readonly NodesPreviewControl owner;
		private readonly INode node;
		private readonly DependencyPropertyChangedHelper<double> dp_ActualWidth;
		private bool boxIsFocused;
		private bool isUIExists;
		private bool isRequired;
		private ICancelable? uiLoad;
		private double opacity = 1.0;
		/// <summary>
		/// Weak, so a UI dropped by SetRequired(false) can be reused later but may also be
		/// collected in the meantime.
		/// </summary>
		private WeakReferenceT<INodePreviewUI>? uiCache = new WeakReferenceT<INodePreviewUI>(null);
		private INodePreviewUI? ui;
		
		
		public NodePreviewUIBox(
			NodesPreviewControl owner,
			INode node)
		{
			if (owner == null) throw new ArgumentNullException(nameof(owner));
			if (node == null) throw new ArgumentNullException(nameof(node));
			this.owner = owner;
			this.node = node;
			this.InitializeComponent();
			dp_ActualWidth = new DependencyPropertyChangedHelper<double>(this, FrameworkElement.ActualWidthProperty);
			dp_ActualWidth.ValueChanged += this_ActualWidthChanged;
		}
		private double FocusedLevel
		{
			get => (double)this.GetValue(FocusedLevelProperty);
			set
			{
				this.BeginAnimation(FocusedLevelProperty, null); // BeginAnimationを使うと、GetValue/SetValueが効かなくなるので、一度止める
				this.SetValue(FocusedLevelProperty, value);
			}
		}
		
		
		// private
		private void UpdateFocusedLevelAnimation()
		{
			// Animating from the current value lets a focus change that arrives midway reverse
			// smoothly from where the level is.
			var from = this.FocusedLevel;
			var to = (this.boxIsFocused) ? 1.0 : 0.0;
			if (from == to)
			{
				this.BeginAnimation(FocusedLevelProperty, null);
				return;
			}
			var duration = this.owner.Config.LayoutDelay;
			var animation = new DoubleAnimation()
			{
				From = from,
				To = to,
				Duration = new Duration(duration),
			};
			this.BeginAnimation(FocusedLevelProperty, animation);
		}
		private void SetUI(
			INodePreviewUI ui)
		{
			this.ui = ui;
			if (ui == null) return;
			this.root.Content = ui;
			ui.IsExistsChanged += this.ui_IsExistsChanged;
			// Brings a new or cached UI up to the box's current level and opacity.
			ui.SetFocusedLevel(this.FocusedLevel);
			ui.SetOpacity(this.opacity);
			this.UpdateIsUIExists();
		}
		private void this_ActualWidthChanged(
			object? sender,
			DependencyPropertyChangedEventArgs e)
		{
			this.UIWidthChanged?.Invoke(this, EventArgs.Empty);
		}
		private void ui_IsExistsChanged(
			object? sender,
			EventArgs e)
		{
			this.UpdateIsUIExists();
		}
		private void UpdateIsUIExists()
		{
			this.IsUIExists = (this.ui != null) && this.ui.IsExists;
			if (this.IsUIExists)
			{
				this.Margin = new Thickness(
					0.0,
					0.0,
					this.owner.Config.MarginWidth,
					0.0);
			}
			else
			{
				this.Margin = new Thickness(0.0);
			}
		}
		private void OnFocusedLevelChanged()
		{
			var inactiveWidth = 0.0;
			var ui = this.ui;
			if (ui != null)
			{
				ui.SetFocusedLevel(this.FocusedLevel);
				inactiveWidth = ui.InactiveWidth;
			}
			// Interpolates from the UI's inactive width to ActiveSize.Width: with 100 and 400,
			// level 0.5 gives (400 - 100) * 0.5 + 100 = 250.
			this.MinWidth = ((this.owner.Config.ActiveSize.Width - inactiveWidth) * this.FocusedLevel) + inactiveWidth;
		}
		private static void OnFocusedLevelChanged(
			DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			var box = (NodePreviewUIBox)d;
			box.OnFocusedLevelChanged();
		}
		
		// IUIBox
		public UIElement Element => this;
		public bool BoxIsFocused
		{
			get => this.boxIsFocused;
			set
			{
				if (this.boxIsFocused == value) return;
				this.boxIsFocused = value;
				this.UpdateFocusedLevelAnimation();
			}
		}
		public void SetRequired(
			bool value)
		{
			if (this.isRequired == value) return;
			this.isRequired = value;
			// true
			if (value)
			{
				if (ui != null) return;
				if (uiLoad != null) return;
				// The target is null once collected or never set, and then a new UI is queried; a
				// cached UI is attached at once.
				var uiCache = this.uiCache.Target;
				if (uiCache != null)
				{
					this.SetUI(uiCache);
				}
				else
				{
					this.uiLoad = this.owner.UIProvider.Query(node, this.SetUI);
					this.UpdateFocusedLevelAnimation();
				}
			}
			// false
			else
			{
				var uiLoad = this.uiLoad;
				if (uiLoad != null)
				{
					uiLoad.Cancel();
					this.uiLoad = null;
				}
				var ui = this.ui;
				if (ui != null)
				{
					this.root.Content = null;
					// The detached UI stays only weakly referenced, and FocusedLevel is reset to 0
					// without animation.
					this.uiCache.Target = ui;
					this.IsUIExists = false;
					ui.IsExistsChanged -= this.ui_IsExistsChanged;
					this.ui = null;
					this.FocusedLevel = 0.0;
				}
			}
		}
		public void SetOutside(
			bool value)
		{
		}
		public void SetOpacity(
			double value)
		{
			this.opacity = value;
			var ui = this.ui;
			if (ui != null)
				ui.SetOpacity(value);
		}
		public void SetUIWidth(
			double value)
		{
			// Width comes from the content and FocusedLevel, so setting it from outside always
			// throws.
			throw new InvalidOperationException();
		}
		/// <summary>
		/// For example, ActualWidth 250 with MarginWidth 8 while the UI exists gives 258; without a
		/// UI the margin is 0.
		/// </summary>
		public double UIWidth => (this.ActualWidth + this.Margin.Right);
		public event EventHandler UIWidthChanged;
		public bool IsUIExists
		{
			get => this.isUIExists;
			set
			{
				if (this.isUIExists == value) return;
				this.isUIExists = value;
				this.IsUIExistsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public event EventHandler IsUIExistsChanged;
	}
}
