// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using FrozenLib.Threading.WorkFlowTasks;

namespace FrozenLib.Threading
{
	/// <summary>
	/// How urgent a piece of queued work is; a higher level runs first.
	/// </summary>
	public enum WorkLevel
	{
		BG,
		Low,
		Normal,
	}

	/// <summary>
	/// A thread (or pool) that runs work handed to it from any thread.
	/// </summary>
	public interface IAsyncThread
	{
		void QueueWorkAsync(Action work);
		void QueueWorkAsync(Action work, WorkLevel level);
	}

	/// <summary>
	/// A thread with a work queue that objects living on it (UI, lists) are bound to.
	/// </summary>
	public interface IMainThread : IAsyncThread
	{
		/// <summary>True on the thread itself.</summary>
		bool CanAccess { get; }

		/// <summary>Runs the work later on this thread, never inside the call.</summary>
		void QueueWork(Action work);
		void QueueWork(Action work, WorkLevel level);

		/// <summary>Runs the work on this thread after the delay (again every delay when repeat is set).</summary>
		ICancelable QueueWorkAt(Action work, TimeSpan delay, bool repeat);

		/// <summary>Counts work that will report back to this thread; each WorkBegin is ended by one WorkEnd.</summary>
		void WorkBegin();
		void WorkEnd();

		/// <summary>
		/// On this thread: runs the next queued work, waiting for one to arrive; false when the
		/// limit is spent first.
		/// </summary>
		bool WaitForNext(TimeLimit limit);
	}

	/// <summary>
	/// Background workers whose completion callbacks run on the owner thread.
	/// </summary>
	public interface IBGThreads
	{
		IMainThread Owner { get; }

		void QueueWork(Action work, Action callback);
		void QueueWork(Action work, Action callback, WorkLevel level);

		/// <summary>A work-flow step that runs the work in the background once activated.</summary>
		IWorkFlowTask BGInvoke(Action work);
	}

	public class BGThreads : IBGThreads
	{
		/// <summary>One pool shared by every owner, so the levels order all background work.</summary>
		private static readonly PoolQueue pool = new PoolQueue();

		/// <summary>
		/// Callbacks of ended works not yet run. Each is also queued to its owner; whichever comes
		/// first runs it.
		/// </summary>
		private static readonly List<Callback> callbacks = new List<Callback>();

		private readonly IMainThread owner;

		public BGThreads(IMainThread owner)
		{
			if (owner == null) throw new ArgumentNullException("owner");
			this.owner = owner;
		}

		public IMainThread Owner
		{
			get { return owner; }
		}

		public void QueueWork(Action work, Action callback)
		{
			QueueWork(work, callback, WorkLevel.Normal);
		}

		/// <summary>
		/// The callback is queued to the owner after the work, also when the work threw.
		/// </summary>
		public void QueueWork(Action work, Action callback, WorkLevel level)
		{
			if (work == null) throw new ArgumentNullException("work");
			pool.Enqueue(() =>
			{
				try
				{
					work();
				}
				finally
				{
					if (callback != null)
					{
						var queued = new Callback(owner, callback);
						lock (callbacks) callbacks.Add(queued);
						owner.QueueWork(queued.Run, level);
					}
				}
			}, level);
		}

		/// <summary>
		/// On the owner's thread: the pool takes no more queued work, the works already running
		/// end, and then their callbacks for this owner run here, in the order the works ended. A
		/// callback that throws is written to the trace and does not stop the others.
		/// </summary>
		internal static void Stop(IMainThread owner)
		{
			pool.Stop();
			List<Callback> left;
			lock (callbacks) left = callbacks.FindAll(c => c.Owner == owner);
			foreach (var callback in left)
			{
				try
				{
					callback.Run();
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex);
				}
			}
		}

		public IWorkFlowTask BGInvoke(Action work)
		{
			return WorkFlowBase.BGInvoke(this, work);
		}

		private sealed class Callback
		{
			public readonly IMainThread Owner;
			private readonly Action action;

			public Callback(IMainThread owner, Action action)
			{
				Owner = owner;
				this.action = action;
			}

			/// <summary>Runs the callback the first time only.</summary>
			public void Run()
			{
				lock (callbacks)
				{
					if (!callbacks.Remove(this)) return;
				}
				action();
			}
		}
	}
}
