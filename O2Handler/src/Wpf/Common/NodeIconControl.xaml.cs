/*
 * Shows the small icon of the node set in the Node dependency property. On each node change the
 * activator is given the new node. Query asks the UI thread's small-icon provider for the icon,
 * using its cache, and the callback sets the image. The reset delegate clears the image.
 */
using System.Windows;

namespace O2Handler.Wpf.Common
{
	/// <summary>
	/// NodeIconControl.xaml の相互作用ロジック
	/// </summary>
	public partial class NodeIconControl
	{
		public NodeIconControl()
		{
			InitializeComponent();
			// The image is sized to the system small-icon metrics, whatever size the provider
			// returns.
			image.Width = SystemParameters.SmallIconWidth;
			image.Height = SystemParameters.SmallIconHeight;

			activator = new NodeInfoActivator(this, Query, () => image.Source = null);
		}

		private readonly NodeInfoActivator activator;

		private FrozenLib.ICancelable Query(O2Lib.INode node)
		{
			var provider = Components.UIThreadResources.GetCurrent().SmallIconProvider;
			// The icon arrives through the callback, possibly later. The returned handle lets the
			// activator cancel a pending query.
			return provider.Query(Node,
				i => image.Source = i,
				O2Lib.Components.QueryCacheOptions.UseCache);
		}

		public static readonly DependencyProperty NodeProperty =
			DependencyProperty.Register("Node", typeof(O2Lib.INode), typeof(NodeIconControl),
			new UIPropertyMetadata(null, OnNodeChanged));

		public O2Lib.INode Node
		{
			get { return (O2Lib.INode)GetValue(NodeProperty); }
			set { SetValue(NodeProperty, value); }
		}

		private static void OnNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((NodeIconControl)d).OnNodeChanged((O2Lib.INode)e.OldValue, (O2Lib.INode)e.NewValue);
		}

		private void OnNodeChanged(O2Lib.INode oldValue, O2Lib.INode newValue)
		{
			activator.SetNode(this.Node);
		}
	}
}
