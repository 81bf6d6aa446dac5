// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FrozenLib.Threading.WorkFlowTasks
{
	/// <summary>
	/// A step of work that starts once activated and reports its end on its owner thread.
	/// Deactivating pauses it where it can; Abort stops it for good without Completed.
	/// </summary>
	public interface IWorkFlowTask
	{
		bool IsActivated { get; set; }
		bool IsCompleted { get; }
		event EventHandler Completed;
		void Abort();
	}

	public abstract class WorkFlowBase : IWorkFlowTask
	{
		private bool isActivated;
		private bool isCompleted;
		private bool isAborted;

		public bool IsActivated
		{
			get { return isActivated; }
			set
			{
				if (isActivated == value) return;
				isActivated = value;
				if (!isCompleted && !isAborted) OnIsActivatedChanged();
			}
		}

		public bool IsCompleted
		{
			get { return isCompleted; }
		}

		protected bool IsAborted
		{
			get { return isAborted; }
		}

		public event EventHandler Completed;

		public void Abort()
		{
			if (isAborted || isCompleted) return;
			isAborted = true;
			OnAbort();
		}

		protected abstract void OnIsActivatedChanged();

		protected virtual void OnAbort()
		{
		}

		protected void Complete()
		{
			if (isCompleted || isAborted) return;
			isCompleted = true;
			if (Completed != null) Completed(this, EventArgs.Empty);
		}

		/// <summary>Runs the work on the background threads; completes on their owner.</summary>
		public static IWorkFlowTask BGInvoke(IBGThreads bg, Action work)
		{
			return new BGInvokeTask(bg, work);
		}

		/// <summary>Enumerates the batches of the source on the background threads; their items arrive on their owner.</summary>
		public static AsyncSourceForeachTask<T> BGSource<T>(IBGThreads bg, IEnumerable<T[]> source)
		{
			return new AsyncSourceForeachTask<T>(bg, source);
		}

		private sealed class BGInvokeTask : WorkFlowBase
		{
			private readonly IBGThreads bg;
			private readonly Action work;
			private bool started;

			public BGInvokeTask(IBGThreads bg, Action work)
			{
				if (bg == null) throw new ArgumentNullException("bg");
				if (work == null) throw new ArgumentNullException("work");
				this.bg = bg;
				this.work = work;
			}

			protected override void OnIsActivatedChanged()
			{
				if (!IsActivated || started) return;
				started = true;
				bg.QueueWork(() =>
				{
					if (!IsAborted) work();
				}, Complete);
			}
		}
	}

	/// <summary>
	/// Runs the tasks an iterator yields one after another on the owner thread: the code after a
	/// yield runs once that task has completed. Deactivating pauses the current task and the flow.
	/// </summary>
	public class WorkFlow : WorkFlowBase
	{
		private readonly IMainThread owner;
		private readonly IEnumerator<IWorkFlowTask> steps;
		private IWorkFlowTask current;
		private bool isStepping;

		public WorkFlow(IMainThread owner, IEnumerable<IWorkFlowTask> steps)
		{
			if (owner == null) throw new ArgumentNullException("owner");
			if (steps == null) throw new ArgumentNullException("steps");
			this.owner = owner;
			this.steps = steps.GetEnumerator();
		}

		protected override void OnIsActivatedChanged()
		{
			if (current != null) current.IsActivated = IsActivated;
			else if (IsActivated) Continue();
		}

		protected override void OnAbort()
		{
			if (current != null) current.Abort();
			current = null;
			steps.Dispose();
		}

		private void Continue()
		{
			if (!owner.CanAccess)
			{
				owner.QueueWorkAsync(Continue);
				return;
			}
			if (isStepping) return;
			isStepping = true;
			try
			{
				while (IsActivated && !IsAborted && !IsCompleted && current == null)
				{
					if (!steps.MoveNext())
					{
						steps.Dispose();
						Complete();
						return;
					}
					var task = steps.Current;
					if (task == null || task.IsCompleted) continue;
					current = task;
					task.Completed += current_Completed;
					task.IsActivated = true;
				}
			}
			finally
			{
				isStepping = false;
			}
		}

		private void current_Completed(object sender, EventArgs e)
		{
			((IWorkFlowTask)sender).Completed -= current_Completed;
			if (sender != current) return;
			current = null;
			Continue();
		}
	}

	/// <summary>
	/// Takes the batches of a source one by one on the background threads and hands their items
	/// to the ForEach actions on the owner thread, while CacheSize (the number of items still
	/// wanted) is above zero; items of a batch beyond that wait in the cache. OnInit actions run
	/// when it starts, OnEnd actions when the source is exhausted and the cache is empty.
	/// </summary>
	public class AsyncSourceForeachTask<T> : WorkFlowBase
	{
		private readonly IBGThreads bg;
		private readonly IEnumerable<T[]> source;
		private readonly Queue<T> cache = new Queue<T>();
		private IEnumerator<T[]> enumerator;
		private Action<T> forEach;
		private Action onInit;
		private Action onEnd;
		private int cacheSize = int.MaxValue;
		private bool started;
		private bool fetching;
		private bool exhausted;
		private bool delivering;

		public AsyncSourceForeachTask(IBGThreads bg, IEnumerable<T[]> source)
		{
			if (bg == null) throw new ArgumentNullException("bg");
			if (source == null) throw new ArgumentNullException("source");
			this.bg = bg;
			this.source = source;
		}

		public int CacheSize
		{
			get { return cacheSize; }
			set
			{
				cacheSize = value;
				Next();
			}
		}

		public void ForEach(Action<T> action)
		{
			forEach += action;
		}

		public void OnInit(Action action)
		{
			onInit += action;
		}

		public void OnEnd(Action action)
		{
			onEnd += action;
		}

		protected override void OnIsActivatedChanged()
		{
			if (IsActivated && !started)
			{
				started = true;
				if (onInit != null) onInit();
			}
			Next();
		}

		protected override void OnAbort()
		{
			if (!fetching && enumerator != null) bg.QueueWork(enumerator.Dispose, null);
		}

		/// <summary>Hands out cached items, then fetches the next batch or ends.</summary>
		private void Next()
		{
			if (delivering) return;
			delivering = true;
			try
			{
				while (started && IsActivated && !IsAborted && !IsCompleted && cacheSize > 0 && cache.Count != 0)
				{
					var item = cache.Dequeue();
					if (forEach != null) forEach(item);
				}
			}
			finally
			{
				delivering = false;
			}
			if (!started || fetching || !IsActivated || IsAborted || IsCompleted || cache.Count != 0) return;
			if (exhausted)
			{
				if (onEnd != null) onEnd();
				Complete();
				return;
			}
			if (cacheSize > 0) Fetch();
		}

		private void Fetch()
		{
			fetching = true;
			T[] batch = null;
			bg.QueueWork(() =>
			{
				if (IsAborted)
				{
					if (enumerator != null) enumerator.Dispose();
					return;
				}
				try
				{
					if (enumerator == null) enumerator = source.GetEnumerator();
					if (enumerator.MoveNext()) batch = enumerator.Current ?? new T[0];
					else enumerator.Dispose();
				}
				catch (Exception ex)
				{
					// A failing source ends like an exhausted one.
					Trace.WriteLine(ex);
					batch = null;
				}
			}, () =>
			{
				fetching = false;
				if (IsAborted)
				{
					if (batch != null) bg.QueueWork(enumerator.Dispose, null);
					return;
				}
				if (batch == null) exhausted = true;
				else foreach (var item in batch) cache.Enqueue(item);
				Next();
			});
		}
	}
}
