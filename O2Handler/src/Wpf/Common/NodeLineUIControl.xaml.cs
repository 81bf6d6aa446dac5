/*
 * Shows a one-line UI for a node. Setting Node passes the node to a NodeInfoActivator, which is
 * built with Query and with a callback that clears Content. Query asks the NodeLineUIProvider from
 * the current UIThreadResources for the node and places the returned element as Content.
 */
using System.Windows;
using System.Windows.Controls;

using O2Handler.Wpf.Common;
using O2Handler.Components;
using FrozenLib;
using O2Lib;

namespace O2Handler.Wpf.Common
{
	public partial class NodeLineUIControl : UserControl
	{
		public static readonly DependencyProperty NodeProperty = DependencyProperty.Register(
			"Node", typeof(INode), typeof(NodeLineUIControl),
			new UIPropertyMetadata(null, OnNodeChanged));
		public INode Node
		{
			get { return (INode)GetValue(NodeProperty); }
			set { SetValue(NodeProperty, value); }
		}
		static void OnNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((NodeLineUIControl)d).OnNodeChanged((INode)e.OldValue, (INode)e.NewValue);
		}
		/// <summary>
		/// Hands the new node to the activator, which runs Query for it.
		/// </summary>
		void OnNodeChanged(INode oldValue, INode newValue)
		{
			// Reads the property rather than newValue; inside the change callback both hold the
			// same node.
			this.activator.SetNode(Node);
		}

		readonly NodeInfoActivator activator;

		public NodeLineUIControl()
		{
			InitializeComponent();
			this.activator = new NodeInfoActivator(this, Query, () => Content = null);
		}

		ICancelable Query(INode node)
		{
			// The provider is fetched on every query rather than cached in a field.
			var provider = UIThreadResources.GetCurrent().NodeLineUIProvider;
			// The content is cleared when the provider gives no result.
			return provider.Query(Node, i => Content = i == null ? null : i.Element);
		}
	}
}
