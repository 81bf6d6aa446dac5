/*
 * Animates a double with constant jerk. MoveTo(value, time) keeps the current value and velocity
 * and picks acceleration and jerk so that after time ticks the value hits the target with zero
 * velocity. Move advances along that curve exactly, and ticks beyond time continue the curve past
 * the target.
 */
using System;

namespace O2Lib
{
	public struct PhaseDouble
	{
		private double value;
		private double velocity;
		private double acceleration;
		private double acceleration2;

		public PhaseDouble(double value)
		{
			this.value = value;
			this.velocity = 0;
			this.acceleration = 0;
			this.acceleration2 = 0;
		}

		public void MoveTo(double value)
		{
			this.value = value;
			this.velocity = 0;
			this.acceleration = 0;
			this.acceleration2 = 0;
		}

		public void MoveTo(double value, long time)
		{
			if (time <= 0)
				throw new ArgumentOutOfRangeException("end");
			double deltaPosition = value - this.value;
			double time_ = time;
			double time2 = time_ * time_;
			double time3 = time2 * time_;
			// Example: from 0 at rest to 10 in 10 ticks gives acceleration 0.6 and jerk -0.12, and
			// Move(10) then yields 30 - 20 = 10 with velocity 0.
			this.acceleration = (6 * deltaPosition - 4 * this.velocity * time_) / time2;
			this.acceleration2 = 6 * (this.velocity * time_ - 2 * deltaPosition) / time3;
		}

		public void Move(long elapsed)
		{
			double tick = elapsed;
			double tick2 = tick * tick;
			double tick3 = tick2 * tick;
			this.value += this.velocity * tick + this.acceleration * tick2 / 2 + this.acceleration2 * tick3 / 6;
			this.velocity += this.acceleration * tick + this.acceleration2 * tick2 / 2;
			this.acceleration += this.acceleration2 * tick;
		}

		public double Value
		{
			get { return this.value; }
			set { this.value = value; }
		}
	}
}
