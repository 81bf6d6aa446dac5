/*
 * Builds a view for a node id by asking each view module for that id, in the order GetModules
 * yields them; the first non-null view wins, and DefaultNodeIdView over the resolver is the
 * fallback.
 */
using System;
using FrozenLib;
using JetBrains.Annotations;
using O2Handler.Wpf.NodeIdViews;
using O2Lib;
using O2Lib.Components;

namespace O2Handler.Wpf
{
	public class NodeIdViewFactory : FromIdModules<INodeIdViewModule, NodeIdViewModuleInfo>, INodeIdViewFactory
	{
		private readonly NodeResolver resolver;
		
		[PublicAPI]
		public NodeIdViewFactory([NotNull] NodeResolver resolver) : base(typeof(NodeIdViewModuleAttribute), NodeIdViewModuleInfo.Create)
		{
			if (resolver == null) throw new ArgumentNullException(nameof(resolver));
			this.resolver = resolver;
		}
		
		[PublicAPI]
		[NotNull]
		public INodeIdView Create([NotNull] NodeId id)
		{
			// Modules receive this factory, so they can reach the resolver through
			// INodeIdViewFactory.Resolver.
			foreach (var module in this.GetModules(id))
			{
				var item = module.Create(this, id);
				if (item != null) return item;
			}
			return new DefaultNodeIdView(resolver, id);
		}
		
		NodeResolver INodeIdViewFactory.Resolver => resolver;
	}
}
