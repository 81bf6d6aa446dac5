/*
 * Exposes the shell namespace as a node tree under a fixed root id. Each ItemIdList item maps to
 * one NodeId level, encoded as Base64, and desktop items are wrapped as ShellNsNode instances.
 */
using FrozenLib;
using FrozenLib.Collections;
using FrozenLib.Threading;
using FrozenLib.Windows.Shell;
using O2Lib;
using O2Lib.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace O2Handler.ShellNamespace
{
	[NamespaceModule]
	public class ShellNs : NsNodeBase
	{
		public ShellNs() : base( Namespace )
		{
			this.desktop = new ShellDesktop( ComSTAThread.GetThread() );
		}

		protected override IEnumerable<INode> GetSubNodesOverride()
		{
			return this.desktop.Select( i => (INode)new ShellNsNode( i ) );
		}

		protected override INode GetNodeByIdImpl( NodeId id, DateTime time )
		{
			var itemIdList = ToItemIdList( id );
			var shellNode = desktop[ itemIdList ];
			
			if( shellNode == null ) { return null; }
			return new ShellNsNode( shellNode );
		}

		public static NodeId ToNodeId( ItemIdList id )
		{
			var res = NamespaceId;
			foreach( var i in id.ToBase64Strings() ) { res = res.CreateSubId( i ); }
			return res;
		}

		public static ItemIdList ToItemIdList( NodeId id )
		{
			var items = new List<byte[]>();
			// Walks up from the id to the namespace depth, so items are collected leaf first, and
			// Reverse restores root-to-leaf order; for example, names A then B under the root are
			// read as B, A and returned as A, B.
			while( id.Depth > NamespaceId.Depth )
			{
				items.Add( Convert.FromBase64String( id.Name ) );
				id = id.Parent;
			}
			items.Reverse();

			return new ItemIdList( items );
		}

		[NodeProperty]
		string LocationFullName => "デスクトップ";

		public const string Namespace = "ShellNamespace";
		public static NodeId NamespaceId = NodeId.Root.CreateSubId( Namespace );

		private readonly ShellDesktop desktop;
	}
}
