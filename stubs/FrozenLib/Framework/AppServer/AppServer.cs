// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using FrozenLib.Threading;

namespace FrozenLib.Framework.AppServer
{
	public class InvokeCommandEvnetArgs : EventArgs
	{
		public InvokeCommandEvnetArgs(string[] arguments)
		{
			if (arguments == null) throw new ArgumentNullException("arguments");
			Arguments = arguments;
		}

		/// <summary>The command line of a launch.</summary>
		public string[] Arguments { get; private set; }
	}

	/// <summary>
	/// The running instance: its main thread (a dispatcher loop on the thread that created it) and
	/// the pipe on which later launches hand over their command lines.
	/// </summary>
	public class AppServer
	{
		private readonly WpfThread mainThread = WpfThread.FromCurrentThread();
		private bool isShuttingDown;

		public IMainThread MainThread
		{
			get { return mainThread; }
		}

		internal event EventHandler QueryStopWorks;
		internal event EventHandler Exit;

		/// <summary>Runs the main loop until Shutdown.</summary>
		public virtual void Run()
		{
			mainThread.Run();
		}

		/// <summary>
		/// Stops the background pool (the works already running end and their callbacks run here),
		/// asks the works to stop, lets the program clean up, then ends the main loop; once only.
		/// </summary>
		public void Shutdown()
		{
			if (!mainThread.CanAccess)
			{
				mainThread.QueueWorkAsync(Shutdown);
				return;
			}
			if (isShuttingDown) return;
			isShuttingDown = true;
			BGThreads.Stop(mainThread);
			if (QueryStopWorks != null) QueryStopWorks(this, EventArgs.Empty);
			if (Exit != null) Exit(this, EventArgs.Empty);
			mainThread.Shutdown();
		}

		/// <summary>
		/// Takes command lines sent to the pipe, one per connection, and hands each to received on
		/// the main thread.
		/// </summary>
		internal void Listen(string pipeName, Action<string[]> received)
		{
			var thread = new Thread(() =>
			{
				while (true)
				{
					using (var pipe = CreatePipe(pipeName))
					{
						try
						{
							pipe.WaitForConnection();
							var reader = new BinaryReader(pipe);
							var args = new string[reader.ReadInt32()];
							for (int i = 0; i < args.Length; i++) args[i] = reader.ReadString();
							mainThread.QueueWorkAsync(() => received(args));
						}
						catch (IOException)
						{
							// A sender that broke off: wait for the next one.
						}
					}
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>Hands a command line to the running instance.</summary>
		internal static void Send(string pipeName, string[] args)
		{
			Send(pipeName, args, 10000);
		}

		/// <summary>Hands a command line to a running instance, if one answers at once.</summary>
		internal static bool TrySend(string pipeName, string[] args)
		{
			try
			{
				Send(pipeName, args, 200);
				return true;
			}
			catch (Exception ex) when (ex is TimeoutException || ex is IOException)
			{
				return false;
			}
		}

		private static void Send(string pipeName, string[] args, int timeout)
		{
			using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
			{
				pipe.Connect(timeout);
				// The running instance may bring its window to the front for this launch.
				if (Environment.OSVersion.Platform == PlatformID.Win32NT) AllowSetForegroundWindow(ASFW_ANY);
				var writer = new BinaryWriter(pipe);
				writer.Write(args.Length);
				foreach (var arg in args) writer.Write(arg);
				writer.Flush();
			}
		}

		const int ASFW_ANY = -1;

		[DllImport("user32.dll")]
		static extern bool AllowSetForegroundWindow(int dwProcessId);

		/// <summary>
		/// On Windows only the current user may open the pipe, and never over the network.
		/// </summary>
		private static NamedPipeServerStream CreatePipe(string pipeName)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return new NamedPipeServerStream(pipeName, PipeDirection.In, 1);
			var security = new PipeSecurity();
			security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User,
				PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance, AccessControlType.Allow));
			security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
				PipeAccessRights.FullControl, AccessControlType.Deny));
			return new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte,
				PipeOptions.None, 0, 0, security);
		}
	}

	/// <summary>
	/// The server of a WPF program: an Application object (for its resources and pack URIs) on
	/// the main thread, which runs the dispatcher loop.
	/// </summary>
	public class AppServer_Wpf : AppServer
	{
		public override void Run()
		{
			if (System.Windows.Application.Current == null)
				new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
			base.Run();
		}
	}
}
