/*
 * Starts the WPF app through the app-server base class. It creates the one main window at init and
 * brings it forward on every invoke command.
 */
using System;
using FrozenLib.Framework.AppServer;

namespace O2StartupManager
{
	class Program : AppServerProgramBase_Wpf
	{
		MainWindow window;

		[STAThread]
		public static void Main(string[] args)
		{
			new Program().Run(args);
		}

		protected override void OnInit()
		{
			base.OnInit();
			window = new MainWindow();
			Windows.Add(window);
		}

		protected override void OnInvokeCommand(InvokeCommandEvnetArgs e)
		{
			// A command that arrives before OnInit has created the window is ignored.
			if (window == null) return;
			window.Show();
			window.Activate();
		}
	}
}
