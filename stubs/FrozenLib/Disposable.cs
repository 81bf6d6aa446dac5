// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Threading;

namespace FrozenLib
{
	/// <summary>
	/// Runs an action once on the first Dispose.
	/// </summary>
	public class Disposable : IDisposable
	{
		/// <summary>
		/// Does nothing when disposed.
		/// </summary>
		public static readonly Disposable Empty = new Disposable(null);

		private Action action;

		public Disposable(Action action)
		{
			this.action = action;
		}

		public void Dispose()
		{
			var a = Interlocked.Exchange(ref action, null);
			if (a != null) a();
		}
	}

	/// <summary>
	/// Counts nested scopes: Begin increments Value and disposing the returned scope decrements it.
	/// </summary>
	public class CounterScope
	{
		private int value;

		public int Value
		{
			get { return value; }
		}

		public IDisposable Begin()
		{
			Interlocked.Increment(ref value);
			return new Disposable(() => Interlocked.Decrement(ref value));
		}
	}

	/// <summary>
	/// Fills a type argument where no value is needed.
	/// </summary>
	public struct EmptyType
	{
	}
}
