// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace FrozenLib.Threading
{
	/// <summary>
	/// Work queues by level; Take returns the oldest work of the highest level.
	/// </summary>
	internal sealed class LevelQueue
	{
		private readonly Queue<Action>[] queues = { new Queue<Action>(), new Queue<Action>(), new Queue<Action>() };

		public void Add(Action work, WorkLevel level)
		{
			queues[(int)level].Enqueue(work);
		}

		public Action Take()
		{
			for (int i = queues.Length - 1; i >= 0; i--)
			{
				if (queues[i].Count != 0) return queues[i].Dequeue();
			}
			return null;
		}
	}

	/// <summary>
	/// Runs work on pool threads, at most one per processor at once, higher levels first. An
	/// exception from the work is written to the trace and does not stop the pool. Once stopped
	/// it takes no more queued work.
	/// </summary>
	internal sealed class PoolQueue
	{
		private readonly LevelQueue queue = new LevelQueue();
		private readonly int maxRunning = Math.Max(2, Environment.ProcessorCount);
		private int running;
		private bool isStopped;

		public void Enqueue(Action work, WorkLevel level)
		{
			if (work == null) throw new ArgumentNullException("work");
			lock (queue)
			{
				queue.Add(work, level);
				if (running >= maxRunning || isStopped) return;
				running++;
			}
			ThreadPool.QueueUserWorkItem(Worker);
		}

		/// <summary>Takes no more queued work and waits until the works already running have ended.</summary>
		public void Stop()
		{
			lock (queue)
			{
				isStopped = true;
				while (running != 0) Monitor.Wait(queue);
			}
		}

		private void Worker(object state)
		{
			while (true)
			{
				Action work;
				lock (queue)
				{
					work = isStopped ? null : queue.Take();
					if (work == null)
					{
						running--;
						Monitor.PulseAll(queue);
						return;
					}
				}
				try
				{
					work();
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex);
				}
			}
		}
	}

	public sealed class ThreadPoolInvoker : IAsyncThread
	{
		private static readonly ThreadPoolInvoker instance = new ThreadPoolInvoker();
		private readonly PoolQueue pool = new PoolQueue();

		private ThreadPoolInvoker()
		{
		}

		public static ThreadPoolInvoker GetInstance()
		{
			return instance;
		}

		public void QueueWorkAsync(Action work)
		{
			QueueWorkAsync(work, WorkLevel.Normal);
		}

		public void QueueWorkAsync(Action work, WorkLevel level)
		{
			pool.Enqueue(work, level);
		}
	}

	/// <summary>
	/// Runs the work at once on the calling thread.
	/// </summary>
	public sealed class CurrentThreadInvoker : IAsyncThread
	{
		public static readonly CurrentThreadInvoker Default = new CurrentThreadInvoker();

		private CurrentThreadInvoker()
		{
		}

		public void QueueWorkAsync(Action work)
		{
			if (work == null) throw new ArgumentNullException("work");
			work();
		}

		public void QueueWorkAsync(Action work, WorkLevel level)
		{
			QueueWorkAsync(work);
		}
	}
}
