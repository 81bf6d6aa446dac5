/*
 * Resolves a loader from a node property on a background worker, then asks that loader for a value
 * and hands it to the caller's callback, with one Cancelable covering both stages.
 */
using FrozenLib;
using FrozenLib.Threading;
using O2Lib;
using O2Lib.Components;
using static O2Lib.NodeProperties;
using System;

namespace O2Handler.Components
{
	public class NodeUIProvider<T, TArg, TValue> : INodePropertyProvider<TValue> where T : class, IUILoader<TArg,TValue> where TValue : class
	{
		public NodeUIProvider( IBGThreads bg, NodeResolver resolver, IDef<T> property ) : this( bg, resolver, property, default(TArg) )
		{
		}

		public NodeUIProvider( IBGThreads bg, NodeResolver resolver, IDef<T> property, TArg arg )
		{
			if( bg == null ) { throw new ArgumentNullException("bg"); }
			if( resolver == null ) { throw new ArgumentNullException("resolver"); }
			if( property == null ) { throw new ArgumentNullException("property"); }

			this.bg = bg;
			this.resolver = resolver;
			this.property = property;

			this.arg = arg;
		}

		public ICancelable Query( INode node, Action<TValue> callback )
		{
			var cancel = new Cancelable();
			T loader = null;

			this.bg.QueueWork( () =>
			{
				// Cancellation is checked at each stage, so a cancel before the loader query
				// starts skips everything after it.
				if( cancel.IsCanceled ) { return; }

				loader = property.Resolve( this.resolver, node );
			}, () =>
			{
				if( cancel.IsCanceled ) { return; }

				if( loader == null )
				{
					callback( null );
					return;
				}

				// WorkBegin is paired with the WorkEnd in the result callback, which runs whether
				// or not a value arrived or the query was canceled.
				bg.Owner.WorkBegin();
				var task = loader.Query( this.bg.Owner, arg, value =>
				{
					if( value.HasValue && !cancel.IsCanceled )
					{
						callback( value.Value );
					}
					this.bg.Owner.WorkEnd();
				}, WorkLevel.Normal );

				// Linking the loader's task lets a later Cancel on the returned object stop the
				// running query.
				cancel.AddCallback( task.Cancel );
			}, WorkLevel.BG );

			return cancel;
		}

		ICancelable INodePropertyProvider<TValue>.Query( INode node, Action<TValue> callback, QueryCacheOptions cacheOption )
		{
			return Query( node, callback );
		}

		private readonly IBGThreads bg;
		private readonly NodeResolver resolver;
		private readonly IDef<T> property;

		protected TArg arg;
	}
}
