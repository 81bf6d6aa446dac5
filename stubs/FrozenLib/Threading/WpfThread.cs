// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

namespace FrozenLib.Threading
{
	/// <summary>
	/// A thread running a WPF dispatcher loop, with its own work queue by level. Each queued work
	/// posts one dispatcher call that runs the highest-level work waiting, so work also runs in
	/// WaitForNext while the thread waits inside a work.
	/// </summary>
	public class WpfThread : IMainThread
	{
		private readonly Dispatcher dispatcher;
		private readonly LevelQueue queue = new LevelQueue();
		private readonly HashSet<Timer> timers = new HashSet<Timer>();
		private DispatcherFrame frame;
		private bool isShutdown;

		private WpfThread(Dispatcher dispatcher)
		{
			this.dispatcher = dispatcher;
		}

		/// <summary>
		/// Starts a new STA thread with its loop running; it ends with Shutdown.
		/// </summary>
		public static WpfThread Create()
		{
			WpfThread created = null;
			using (var ready = new ManualResetEvent(false))
			{
				var thread = new Thread(() =>
				{
					created = new WpfThread(Dispatcher.CurrentDispatcher);
					ready.Set();
					created.Run();
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.IsBackground = true;
				thread.Start();
				ready.WaitOne();
			}
			return created;
		}

		/// <summary>
		/// Binds to the calling thread; its loop runs in <see cref="Run"/>.
		/// </summary>
		internal static WpfThread FromCurrentThread()
		{
			return new WpfThread(Dispatcher.CurrentDispatcher);
		}

		/// <summary>
		/// Raised on the thread when it shuts down, before its loop ends.
		/// </summary>
		public event EventHandler Disposed;

		public bool CanAccess
		{
			get { return dispatcher.CheckAccess(); }
		}

		/// <summary>Runs the loop until Shutdown; on the thread itself.</summary>
		internal void Run()
		{
			frame = new DispatcherFrame();
			Dispatcher.PushFrame(frame);
		}

		public void Shutdown()
		{
			dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				if (isShutdown) return;
				isShutdown = true;
				lock (timers)
				{
					foreach (var timer in timers) timer.Dispose();
					timers.Clear();
				}
				if (Disposed != null) Disposed(this, EventArgs.Empty);
				if (frame != null) frame.Continue = false;
			}));
		}

		public void QueueWork(Action work)
		{
			QueueWork(work, WorkLevel.Normal);
		}

		public void QueueWork(Action work, WorkLevel level)
		{
			if (work == null) throw new ArgumentNullException("work");
			lock (queue)
			{
				queue.Add(work, level);
				Monitor.PulseAll(queue);
			}
			dispatcher.BeginInvoke(ToPriority(level), new Action(RunNext));
		}

		public void QueueWorkAsync(Action work)
		{
			QueueWork(work, WorkLevel.Normal);
		}

		public void QueueWorkAsync(Action work, WorkLevel level)
		{
			QueueWork(work, level);
		}

		public ICancelable QueueWorkAt(Action work, TimeSpan delay, bool repeat)
		{
			if (work == null) throw new ArgumentNullException("work");
			var cancel = new Cancelable();
			Timer timer = null;
			// The set keeps the timer alive until it is done or canceled.
			timer = new Timer(state =>
			{
				if (!repeat) Forget(timer);
				QueueWork(() =>
				{
					if (!cancel.IsCanceled) work();
				});
			});
			lock (timers) timers.Add(timer);
			cancel.AddCallback(() => Forget(timer));
			timer.Change(delay, repeat ? delay : Timeout.InfiniteTimeSpan);
			return cancel;
		}

		/// <summary>No caller reads the count of begun works, so none is kept.</summary>
		public void WorkBegin()
		{
		}

		public void WorkEnd()
		{
		}

		public bool WaitForNext(TimeLimit limit)
		{
			if (limit == null) throw new ArgumentNullException("limit");
			if (!CanAccess) throw new InvalidOperationException();
			Action work;
			lock (queue)
			{
				while (true)
				{
					if (limit.IsExpired) return false;
					work = queue.Take();
					if (work != null) break;
					Monitor.Wait(queue, limit.RemainingMilliseconds);
				}
			}
			work();
			return true;
		}

		private void RunNext()
		{
			Action work;
			lock (queue) work = queue.Take();
			if (work != null) work();
		}

		private void Forget(Timer timer)
		{
			lock (timers)
			{
				if (timers.Remove(timer)) timer.Dispose();
			}
		}

		private static DispatcherPriority ToPriority(WorkLevel level)
		{
			switch (level)
			{
				case WorkLevel.Normal: return DispatcherPriority.Normal;
				case WorkLevel.Low: return DispatcherPriority.Background;
				default: return DispatcherPriority.ContextIdle;
			}
		}
	}
}
