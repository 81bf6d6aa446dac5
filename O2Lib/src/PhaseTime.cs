/*
 * Meters out a time span. SetEnd starts the span from the current UTC time, and each Next returns
 * the ticks since the previous call, capped at what is left, so the returned ticks add up to the
 * span. Before any SetEnd, Next returns 0.
 */
using System;
using FrozenLib;

namespace O2Lib
{
	public struct PhaseTime
	{
		private DateTime prev;
		private TimeSpan left;

		public static PhaseTime New()
		{
			PhaseTime value;
			value.prev = DateTime.MinValue;
			value.left = TimeSpan.Zero;
			return value;
		}

		public void SetEnd(TimeSpan end)
		{
			this.prev = DateTime.UtcNow;
			this.left = end;
		}

		public void SetEnd()
		{
			this.SetEnd(TimeSpan.Zero);
		}

		/// <returns>Tick の差。ゼロの場合は終了した。</returns>
		public long Next()
		{
			DateTime now = DateTime.UtcNow;
			TimeSpan delta = BasicUtility.Min(now - this.prev, this.left);
			this.prev = now;
			this.left -= delta;
			return delta.Ticks;
		}

		public bool IsLeft
		{
			get { return 0 < this.left.Ticks; }
		}
	}
}
