// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace FrozenLib.Threading
{
	/// <summary>
	/// How long a raised event waits: Min after the latest raise, but no longer than Max after the
	/// first raise of the batch.
	/// </summary>
	public class DelayRange
	{
		public DelayRange()
		{
		}

		public DelayRange(TimeSpan delay) : this(delay, delay)
		{
		}

		public DelayRange(TimeSpan min, TimeSpan max)
		{
			if (min < TimeSpan.Zero || max < min) throw new ArgumentOutOfRangeException("min");
			Min = min;
			Max = max;
		}

		[XmlIgnore]
		public TimeSpan Min { get; set; }

		[XmlIgnore]
		public TimeSpan Max { get; set; }

		[XmlAttribute("Min")]
		public string MinText
		{
			get { return XmlConvert.ToString(Min); }
			set { Min = XmlConvert.ToTimeSpan(value); }
		}

		[XmlAttribute("Max")]
		public string MaxText
		{
			get { return XmlConvert.ToString(Max); }
			set { Max = XmlConvert.ToTimeSpan(value); }
		}
	}

	/// <summary>
	/// Gathers raises into one Raised event on the main thread after a delay. While disabled a due
	/// event waits and fires once enabled again.
	/// </summary>
	public class DelayEventDispatcher : IDisposable
	{
		private readonly IMainThread main;
		private readonly object sync = new object();
		private readonly Timer timer;
		private DelayRange delayRange = new DelayRange(TimeSpan.Zero);
		private bool isEnabled = true;
		private bool isPending;
		private bool isDisposed;
		private DateTime firstRaise;
		private DateTime dueTime;

		public DelayEventDispatcher(IMainThread main)
		{
			if (main == null) throw new ArgumentNullException("main");
			this.main = main;
			timer = new Timer(state => main.QueueWorkAsync(Fire));
		}

		public event EventHandler Raised;

		public DelayRange DelayRange
		{
			get { return delayRange; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				delayRange = value;
			}
		}

		/// <summary>Sets the delay after the latest raise; the longest delay is kept at least as long.</summary>
		public TimeSpan MinDelay
		{
			get { return delayRange.Min; }
			set { DelayRange = new DelayRange(value, value > delayRange.Max ? value : delayRange.Max); }
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set
			{
				lock (sync)
				{
					isEnabled = value;
					if (!value || !isPending || DateTime.UtcNow < dueTime) return;
				}
				main.QueueWorkAsync(Fire);
			}
		}

		public void Raise()
		{
			lock (sync)
			{
				if (isDisposed) return;
				var now = DateTime.UtcNow;
				if (!isPending)
				{
					isPending = true;
					firstRaise = now;
				}
				var due = now + delayRange.Min;
				var latest = firstRaise + delayRange.Max;
				dueTime = due < latest ? due : latest;
				var wait = dueTime - now;
				timer.Change(wait < TimeSpan.Zero ? TimeSpan.Zero : wait, Timeout.InfiniteTimeSpan);
			}
		}

		/// <summary>Drops a pending event.</summary>
		public void Cancel()
		{
			lock (sync)
			{
				isPending = false;
				if (!isDisposed) timer.Change(Timeout.Infinite, Timeout.Infinite);
			}
		}

		/// <summary>Fires a pending event now, on the calling thread.</summary>
		public void Flush()
		{
			lock (sync)
			{
				if (!isPending || isDisposed) return;
				isPending = false;
				timer.Change(Timeout.Infinite, Timeout.Infinite);
			}
			OnRaised();
		}

		public void Dispose()
		{
			lock (sync)
			{
				if (isDisposed) return;
				isDisposed = true;
				isPending = false;
				timer.Dispose();
			}
		}

		private void Fire()
		{
			lock (sync)
			{
				if (!isPending || isDisposed || !isEnabled) return;
				// A raise after the timer was set moved the due time on: wait for the rest.
				var left = dueTime - DateTime.UtcNow;
				if (left > TimeSpan.Zero)
				{
					timer.Change(left, Timeout.InfiniteTimeSpan);
					return;
				}
				isPending = false;
			}
			OnRaised();
		}

		private void OnRaised()
		{
			if (Raised != null) Raised(this, EventArgs.Empty);
		}
	}
}
