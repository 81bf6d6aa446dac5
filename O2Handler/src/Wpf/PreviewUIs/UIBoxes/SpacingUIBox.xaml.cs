/*
 * Empty spacer box for the preview layout whose width animates to ActiveSize.Width plus
 * MarginWidth while focused and to 0 otherwise, over the configured LayoutDelay. It reports no UI
 * and forwards Width changes as UIWidthChanged.
 */
using FrozenLib.Wpf;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace O2Handler.Wpf.PreviewUIs.UIBoxes
{
	public partial class SpacingUIBox : IUIBox
	{
		public SpacingUIBox( NodesPreviewControl owner )
		{
			if( owner == null ) { throw new ArgumentNullException("owner"); }
			this.owner = owner;

			InitializeComponent();

			this.dp_Width = new DependencyPropertyChangedHelper<double>( this, WidthProperty );
			this.dp_Width.ValueChanged += this_WidthChanged;
		}

		public UIElement Element => this;

		public bool BoxIsFocused
		{
			get{ return this.boxIsFocused; }
			set
			{
				if( this.boxIsFocused == value ) { return; }
				this.boxIsFocused = value;

				UpdateSizeAnimation();
			}
		}

		public void SetRequired( bool value )
		{
		}

		public void SetOutside( bool value )
		{
			if( !value || this.boxIsFocused ) { return; }
			// Clearing the animation lets the local Width of 0 take effect at once instead of
			// being held by a running animation.
			BeginAnimation( WidthProperty, null );
			Width = 0;
		}

		public void SetOpacity( double value )
		{
		}

		public void SetUIWidth( double value )
		{
			if( double.IsNaN( value ) ) { throw new ArgumentOutOfRangeException("value"); }
			// The width set here is only the starting point; the animation then moves it toward
			// the target that focus decides.
			this.Width = value;

			UpdateSizeAnimation();
		}

		public double UIWidth => this.Width;

		public event EventHandler UIWidthChanged;

		public bool IsUIExists => false;

		public event EventHandler IsUIExistsChanged { add {} remove {} }

		void this_WidthChanged( object sender, DependencyPropertyChangedEventArgs e)
		{
			if( this.UIWidthChanged != null ) { this.UIWidthChanged( this, EventArgs.Empty ); }
		}

		private void UpdateSizeAnimation()
		{
			var animation = new DoubleAnimation();
			animation.Duration = new Duration( owner.Config.LayoutDelay );
			// Starting from the current Width keeps the transition continuous; for example, when
			// focused with ActiveSize.Width 100 and MarginWidth 8, it animates from the current
			// width to 108.
			animation.From = this.Width;

			if( this.boxIsFocused ) { animation.To = owner.Config.ActiveSize.Width + owner.Config.MarginWidth; }
			else								    { animation.To = 0; }

			this.BeginAnimation( WidthProperty, animation );
		}

		private readonly NodesPreviewControl owner;
		private bool boxIsFocused;
		private readonly DependencyPropertyChangedHelper<double> dp_Width;
	}
}
