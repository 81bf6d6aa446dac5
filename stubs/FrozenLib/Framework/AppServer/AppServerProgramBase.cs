// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Threading;
using System.Windows;
using FrozenLib.Threading;

namespace FrozenLib.Framework.AppServer
{
	/// <summary>
	/// A program that runs once per user. The first launch starts the server, runs OnInit on the
	/// main thread, hands its own command line to OnInvokeCommand and runs the main loop; a later
	/// launch hands its command line to the running one's OnInvokeCommand and ends.
	/// </summary>
	public abstract class AppServerProgramBase
	{
		protected AppServer server;
		private IBGThreads bgThread;

		public IMainThread MainThread
		{
			get { return server.MainThread; }
		}

		public IBGThreads BGThread
		{
			get { return bgThread; }
		}

		public void Run(string[] args)
		{
			if (args == null) args = new string[0];
			var name = GetInstanceName();
			bool isFirst;
			using (var mutex = new Mutex(true, name, out isFirst))
			{
				// Named mutexes bind processes together only on Windows; elsewhere a running
				// instance is found by its pipe.
				if (!isFirst || (Environment.OSVersion.Platform != PlatformID.Win32NT && AppServer.TrySend(name, args)))
				{
					if (!isFirst) AppServer.Send(name, args);
					return;
				}
				try
				{
					server = CreateAppServer();
					bgThread = new BGThreads(server.MainThread);
					server.QueryStopWorks += (sender, e) => OnQueryStopWorks();
					server.Exit += (sender, e) => OnExit();
					server.MainThread.QueueWork(() =>
					{
						OnInit();
						OnInvokeCommand(new InvokeCommandEvnetArgs(args));
					});
					server.Listen(name, received => OnInvokeCommand(new InvokeCommandEvnetArgs(received)));
					server.Run();
				}
				finally
				{
					mutex.ReleaseMutex();
				}
			}
		}

		/// <summary>Stops the works, runs OnExit and ends the main loop.</summary>
		public void Shutdown()
		{
			server.Shutdown();
		}

		protected abstract AppServer CreateAppServer();

		protected virtual void OnInit()
		{
		}

		protected abstract void OnInvokeCommand(InvokeCommandEvnetArgs e);

		protected virtual void OnQueryStopWorks()
		{
		}

		protected virtual void OnExit()
		{
		}

		/// <summary>The program's name and the user's, for the mutex and the pipe.</summary>
		private static string GetInstanceName()
		{
			var assembly = Assembly.GetEntryAssembly() ?? typeof(AppServerProgramBase).Assembly;
			var name = string.Format("{0}.{1}.{2}", assembly.GetName().Name, Environment.UserDomainName, Environment.UserName);
			return name.Replace('\\', '_').Replace('/', '_');
		}
	}

	/// <summary>
	/// A WPF program that ends when the last window in Windows has closed.
	/// </summary>
	public abstract class AppServerProgramBase_Wpf : AppServerProgramBase
	{
		private readonly ObservableCollection<Window> windows = new ObservableCollection<Window>();

		protected AppServerProgramBase_Wpf()
		{
			windows.CollectionChanged += windows_CollectionChanged;
		}

		public ObservableCollection<Window> Windows
		{
			get { return windows; }
		}

		protected override AppServer CreateAppServer()
		{
			return new AppServer_Wpf();
		}

		private void windows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null) foreach (Window window in e.OldItems) window.Closed -= window_Closed;
			if (e.NewItems != null) foreach (Window window in e.NewItems) window.Closed += window_Closed;
		}

		private void window_Closed(object sender, EventArgs e)
		{
			windows.Remove((Window)sender);
			if (windows.Count == 0) Shutdown();
		}
	}
}
