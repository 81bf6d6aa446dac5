using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using FrozenLib.Threading;

namespace O2Handler.Components
{
	/// <summary>
	/// Per-thread registry of UI resources, keyed by managed thread id and guarded by a lock so
	/// several UI threads can use it. A thread calls Allocate once, uses GetCurrent while it runs,
	/// then calls Free. A second Allocate on the same thread throws, and so do GetCurrent and Free
	/// without one.
	/// </summary>
	public class UIThreadResources
	{
		private static readonly Dictionary<int, UIThreadResources> table = new Dictionary<int, UIThreadResources>();

		public static void Allocate(Program program, IMainThread main)
		{
			IBGThreads bg = new BGThreads(main);
			Allocate(program, bg);
		}

		public static void Allocate(Program program, IBGThreads bg)
		{
			if (program == null) { throw new ArgumentNullException(); }
			if (bg      == null) { throw new ArgumentNullException("bg"); }

			// Allocation must happen on the thread that owns bg, because the resources are keyed
			// by the current thread's id.
			if (bg.Owner.CanAccess == false) { throw new InvalidOperationException(); }

			var id = Thread.CurrentThread.ManagedThreadId;
			lock (table)
			{
				if (table.ContainsKey(id)) { throw new InvalidOperationException("既にスレッドにリソースが関連付けられています。"); }
				table[id] = new UIThreadResources(program, bg);
			}
		}

		public static void Free()
		{
			var id = Thread.CurrentThread.ManagedThreadId;
			lock (table)
			{
				if (table.Remove(id) == false) { throw new InvalidOperationException(); }
			}
		}

		public static UIThreadResources GetCurrent()
		{
			var id = Thread.CurrentThread.ManagedThreadId;
			lock (table)
			{
				UIThreadResources r;
				// Throws instead of returning null when this thread has no resources.
				if (table.TryGetValue(id, out r) == false) { throw new InvalidOperationException(); }

				return r;
			}
		}

		// ------------------------------------------------

		private readonly Program        program;
		public  readonly IBGThreads     BG;
		public  readonly NodeImageProvider SmallIconProvider;
		public  readonly NodeLineUIProvider NodeLineUIProvider;

		// ctor
		private UIThreadResources(Program program, IBGThreads bg)
		{
			if (program == null) { throw new ArgumentNullException("program"); }
			if (bg      == null) { throw new ArgumentNullException("bg"); }

			// Must come before the providers are built, because the Resolver property reads
			// program.
			this.program       = program;

			// Icons use the system small-icon size.
			var smallIconSize  = new Size(SystemParameters.SmallIconWidth, SystemParameters.SmallIconHeight);

			BG             = bg;
			SmallIconProvider = new NodeImageProvider     (    bg.Owner, program.IconLoader, smallIconSize);
		    NodeLineUIProvider = new NodeLineUIProvider(bg, Resolver);
		}

		// ------------------------------------------------

		public NodeIconLoader IconLoader      { get { return program.IconLoader; } }
		public NodeThumbnailLoader ThumbnailLoader { get { return program.ThumbnailLoader; } }
		public O2Lib.NodeResolver Resolver        { get { return program.Resolver; } }
		public IMainThread Main { get { return BG.Owner; } }
	}
}
