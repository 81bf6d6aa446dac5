/*
 * Read-only view of a fixed node id: the constructor looks the id up through the resolver and
 * shows the node's location full name and icon, or the id's string form when no node is found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using O2Lib;
using O2Lib.UI;
using O2Handler.Wpf.Common;

namespace O2Handler.Wpf.NodeIdViews
{
	/// <summary>
	/// DefaultNodeIdView.xaml の相互作用ロジック
	/// </summary>
	public partial class DefaultNodeIdView : UserControl, INodeIdView
	{
		readonly NodeId id;

		public DefaultNodeIdView(NodeResolver resolver, NodeId id)
		{
			this.id = id;
			InitializeComponent();
			var node = resolver.GetNodeById(id);
			if (node == null)
			{
				nodeLocationFullName.Text = id.ToString();
			}
			else
			{
				nodeLocationFullName.Text = NodeProperties.LocationFullName.Resolve(resolver, node);
				nodeIcon.Node = node;
			}
		}

		#region INodeIdView
		public UIElement UI
		{
			get { return this; }
		}

		public NodeId NodeId
		{
			get { return this.id; }
		}

		/// <summary>
		/// The id never changes, so handlers are neither stored nor raised.
		/// </summary>
		public event EventHandler NodeIdChanged
		{
			add { }
			remove { }
		}
		#endregion
	}
}
