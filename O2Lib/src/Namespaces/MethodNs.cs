/*
 * Provides a "Method" namespace node whose children each stand for a node method. Listing yields
 * one child per method that NodeMethods defines. A lookup by any non-empty name creates a child
 * for it. A child handles only Open: it takes the first argument group as targets and resolves the
 * method named after itself on them with the remaining groups.
 */
using System;
using System.Collections.Generic;
using FrozenLib;

namespace O2Lib.Namespaces
{
	[NamespaceModule]
	public class MethodNs : NsNodeBase, ISubNodeLookupByName, ISubNodeLookupByNameId
	{
		public static readonly string Namespace = "Method";
		public static readonly NodeId NamespaceId = NodeId.Root.CreateSubId( Namespace );
		/// <summary>
		/// A verb's id is a sub id of NamespaceId, for example "Method" then the verb.
		/// </summary>
		public static NodeId GetMethodNodeId( string verb )
		{
			if( verb == null ) throw new ArgumentNullException( "verb" );
			return NamespaceId.CreateSubId( verb );
		}

		public MethodNs()
			: base( Namespace )
		{
		}
		INode ISubNodeLookupByNameId.GetSubNodeByName( string name, DateTime time )
		{
			// Any non-empty name yields a node, whether or not NodeMethods defines a method by
			// that name.
			if( name == string.Empty ) return null;
			return new MethodNsNode( this, name );
		}

		protected override IEnumerable< INode > GetSubNodesOverride()
		{
			foreach( var def in NodeMethods.GetMethods() )
			{
				yield return new MethodNsNode( this, def.Name );
			}
		}
	}

	public class MethodNsNode : NamedNodeBase, INode
	{
		internal MethodNsNode( MethodNs owner, string name )
			: base( owner.Id, name )
		{
		}

		/// <summary>
		/// Example: Open with [[x], [y]] resolves this node's name as a method on [x] with
		/// arguments [[y]]. Other method names or no arguments give null, and an empty first group
		/// throws.
		/// </summary>
		public override INodeMethod GetMethod( NodeResolver resolver, string name, INode[][] arguments )
		{
			if( name != NodeMethods.Open.Name ) return null;
			if( arguments.Length == 0 ) return null;
			var target = arguments[ 0 ];
			if( target.Length == 0 ) throw new ArgumentException( "操作対象が存在しません。" );
			var newArguments = new INode[ arguments.Length - 1 ][];
			Array.Copy( arguments, 1, newArguments, 0, newArguments.Length );
			return resolver.ResolveMethod( target, this.Name, newArguments );
		}
	}
}
