// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;

namespace FrozenLib
{
	/// <summary>
	/// A started operation that can be told to stop.
	/// </summary>
	public interface ICancelable
	{
		void Cancel();
	}

	/// <summary>
	/// A cancel flag with callbacks. Callbacks added after Cancel run at once; each runs once.
	/// </summary>
	public class Cancelable : ICancelable
	{
		private readonly object lockObject = new object();
		private List<Action> callbacks;
		private volatile bool isCanceled;

		public bool IsCanceled
		{
			get { return isCanceled; }
		}

		public void AddCallback(Action callback)
		{
			if (callback == null) throw new ArgumentNullException("callback");
			lock (lockObject)
			{
				if (!isCanceled)
				{
					if (callbacks == null) callbacks = new List<Action>();
					callbacks.Add(callback);
					return;
				}
			}
			callback();
		}

		public void Cancel()
		{
			List<Action> list;
			lock (lockObject)
			{
				if (isCanceled) return;
				isCanceled = true;
				list = callbacks;
				callbacks = null;
			}
			if (list == null) return;
			foreach (var callback in list)
			{
				callback();
			}
		}
	}
}
