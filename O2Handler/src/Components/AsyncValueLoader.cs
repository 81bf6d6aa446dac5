/*
 * Runs a value-producing delegate once, either in the background through a WorkFlow or on demand
 * on the calling thread, and keeps the result. The constructor wraps the delegate in a guarded
 * action that both the background step and GetValue share. Whichever runs it first stores the
 * value and clears the action, so the other finds nothing left to do. When the background step
 * finishes it clears the task and raises Loaded once. AsyncNodePropertyTextLoader specialises this
 * to resolve a node property's text.
 */
using FrozenLib;
using FrozenLib.Threading;
using FrozenLib.Threading.WorkFlowTasks;
using O2Lib;
using static O2Lib.NodeProperties;
using System;
using System.Collections.Generic;

namespace O2Handler.Components
{
	public class AsyncValueLoader<T> : IDisposable
	{
		public AsyncValueLoader( IBGThreads bg, Func<T> load )
		{
			if( bg == null ) { throw new ArgumentNullException("bg"); }
			if( load == null ) { throw new ArgumentNullException("load"); }

			// lockKey is captured by the closure and is assigned the task just below, so once the
			// action runs, the lock uses the WorkFlow object.
			var lockKey = (object)null;
			this.load = () =>
			{
				lock( lockKey )
				{
					// This is checked inside the lock so that a caller that waited for the lock
					// does not run the delegate a second time.
					if( this.load == null ) { return; }
					this.value = load();
					this.load = null;
				}
			};

			this.task = new WorkFlow( bg.Owner, LoadTask( bg, this.load ) );
			lockKey = this.task;
		}

		public void Dispose()
		{
			if( this.task == null ) { return; }
			this.task.Abort();
		}

		public T GetValue()
		{
			// Runs the load on the calling thread and blocks until it finishes, unless it has already
			// run. Later calls return the stored value.
			var load = this.load;
			if( load != null ) { load(); this.load = null; }
			return this.value;
		}

		public T TryGetValue()
		{
			if( this.task != null ) { this.task.IsActivated = true; }
			return this.value;
		}

		public bool TryGetValue( out T value )
		{
			value = TryGetValue();
			// True once the load has run, through GetValue or in the background.
			return this.load == null;
		}

		public event EventHandler Loaded
		{
			// Handlers added after the background step has finished are not stored, because task
			// is null by then.
			add 	 { if( this.task != null ) { this.loaded += value; } }
			remove { if( this.task != null ) { this.loaded -= value; } }
		}

		private IEnumerable<IWorkFlowTask> LoadTask( IBGThreads bg, Action load )
		{
			if( load != null ) { yield return WorkFlow.BGInvoke( bg, load ); }

			this.task = null;
			if( this.loaded != null ) { this.loaded( this, EventArgs.Empty ); this.loaded = null; }
		}

		private IWorkFlowTask task;
		private Action load;
		private T value;
		private EventHandler loaded;
	}

	public class AsyncNodePropertyTextLoader : AsyncValueLoader<string>
	{
		public static AsyncNodePropertyTextLoader Create( IDef def, INode node )
		{
			var res = UIThreadResources.GetCurrent();
			return new AsyncNodePropertyTextLoader( res.BG, def, res.Resolver, node );
		}

		public AsyncNodePropertyTextLoader( IBGThreads bg, IDef def, NodeResolver resolver, INode node ) : base( bg, () => def.ResolveText( resolver, node ) )
		{
			if( def == null ) { throw new ArgumentNullException("def"); }
			if( resolver == null ) { throw new ArgumentNullException("resolver"); }
			if( node == null ) { throw new ArgumentNullException("node"); }
		}
	}
}
