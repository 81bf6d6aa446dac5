// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Diagnostics;
using System.Threading;

namespace FrozenLib
{
	/// <summary>
	/// A deadline counted from creation. A null timeout never runs out; a zero timeout is already
	/// spent.
	/// </summary>
	public class TimeLimit
	{
		private readonly TimeSpan? timeout;
		private readonly Stopwatch watch = Stopwatch.StartNew();

		public TimeLimit(TimeSpan? timeout)
		{
			this.timeout = timeout;
		}

		/// <summary>
		/// Time left, never negative; <see cref="Timeout.InfiniteTimeSpan"/> without a limit.
		/// </summary>
		public TimeSpan Remaining
		{
			get
			{
				if (timeout == null) return Timeout.InfiniteTimeSpan;
				var left = timeout.Value - watch.Elapsed;
				return left < TimeSpan.Zero ? TimeSpan.Zero : left;
			}
		}

		/// <summary>
		/// Time left in milliseconds for wait calls: -1 without a limit.
		/// </summary>
		public int RemainingMilliseconds
		{
			get
			{
				if (timeout == null) return Timeout.Infinite;
				return (int)Math.Min(int.MaxValue, Math.Ceiling(Remaining.TotalMilliseconds));
			}
		}

		public bool IsExpired
		{
			get { return timeout != null && watch.Elapsed >= timeout.Value; }
		}
	}
}
