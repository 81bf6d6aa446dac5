/*
 * Hosts an inner editor view, built by an INodeIdViewFactory for the current NodeId, and keeps it
 * in sync with a two-way NodeId dependency property. A change to NodeId rebuilds the inner view
 * when the view's id differs. Edits in the inner view are written back to the property, and a
 * factory change rebuilds the view from the current id. NodeIdChanged is raised after every
 * property change from either direction.
 */
using O2Lib;
using System.Windows;
using System.Windows.Controls;

namespace O2Handler.Wpf.Common
{
	public partial class NodeIdView : UserControl
	{
		public NodeIdView()
		{
			InitializeComponent();
		}

		public NodeId NodeId
		{
			get{ return (NodeId)GetValue( NodeIdProperty ); }
			set{ SetValue( NodeIdProperty, value ); }
		}

		public static readonly DependencyProperty NodeIdProperty = DependencyProperty.Register( "NodeId",
																														typeof( NodeId ),
																														typeof( NodeIdView ),
																														new FrameworkPropertyMetadata(
																															null,
																															FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
																															OnNodeIdChanged
																														) );

		public event System.EventHandler NodeIdChanged;
		private static void OnNodeIdChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			var view = (NodeIdView)d;

			var newValue = (NodeId)e.NewValue;
			{
				// this.nodeId, this.nodeIdView を更新する
				if( newValue != view.GetNodeId() )
				{
					view.SetNodeId( newValue );
				}
			}

			if( view.NodeIdChanged != null ) { view.NodeIdChanged( view, System.EventArgs.Empty ); }
		}

		public INodeIdViewFactory NodeIdViewFactory
		{
			get{ return (INodeIdViewFactory)GetValue( NodeIdViewFactoryProperty ); }
			set{ SetValue( NodeIdViewFactoryProperty, value ); }
		}

		public static readonly DependencyProperty NodeIdViewFactoryProperty = DependencyProperty.Register( "NodeIdViewFactory",
																														typeof( INodeIdViewFactory ),
																														typeof( NodeIdView ),
																														new FrameworkPropertyMetadata(
																														null,
																														FrameworkPropertyMetadataOptions.None,
																														OnNodeViewFactoryChanged
																														) );

		private static void OnNodeViewFactoryChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			// nodeIdView も更新する
			var view = (NodeIdView)d;

			view.factory = (INodeIdViewFactory)e.NewValue;
			// Rebuilds the inner view from the current id.
			view.SetNodeId( view.NodeId );
		}

		private NodeId GetNodeId()
		{
			// The inner view's id takes precedence over the stored field, since edits made in the
			// inner view are not copied into nodeID.
			if( this.nodeIdView != null ) { return this.nodeIdView.NodeId; }
			return this.nodeID;
		}

		private void SetNodeId( NodeId value )
		{
			this.nodeID = value;
			// Without a factory only the id is stored; setting a factory later builds the view
			// from NodeId.
			if( this.factory == null ) { return; }
			
			if( value == null ) { SetNodeIdView( null ); return; }

			SetNodeIdView( this.factory.Create( value ) );
		}

		private void SetNodeIdView( INodeIdView value )
		{
			if( this.nodeIdView != null )
			{
				// The old view is unhooked before it is replaced, so its later changes no longer
				// write back.
				this.nodeIdView.NodeIdChanged -= nodeIdView_NodeIdChanged;
				this.box_CmdEditUI.Content = null;
			}

			this.nodeIdView = value;
			if( this.nodeIdView != null )
			{
				this.box_CmdEditUI.Content = this.nodeIdView.UI;
				this.nodeIdView.NodeIdChanged += nodeIdView_NodeIdChanged;
			}
		}

		private void nodeIdView_NodeIdChanged( object sender, System.EventArgs e )
		{
			SetValue( NodeIdProperty, GetNodeId() );
		}

		private INodeIdViewFactory 	factory;

		private NodeId		nodeID;
		private INodeIdView 	nodeIdView;
	}
}
