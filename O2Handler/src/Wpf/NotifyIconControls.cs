/*
 * Puts a tray icon and its context menu on screen and forwards each menu choice to the Program
 * that was passed in. A left click on the icon opens the command line window directly. The
 * right-click menu comes from the ContextMenuStrip assigned in InitializeComponent.
 */
using FrozenLib.Wpf;
using System;
using System.Windows;
using System.Windows.Forms;

namespace O2Handler.Wpf
{
    public partial class NotifyIconControls
    {
        private readonly Program program;

        public NotifyIconControls(Program program)
        {
            if (program == null)
                throw new ArgumentNullException("program");

            this.program = program;
            // Program is stored before InitializeComponent, so it is set by the time the icon and
            // menu handlers are wired up.
            InitializeComponent();
        }

        public bool NotifyIconVisible
        {
            get { return this.notifyIcon.Visible; }
            // Shows or hides the tray icon only; the control itself is not affected.
            set { this.notifyIcon.Visible = value; }
        }

        private void menu_ShowCmdLineWindow_Click(object sender, EventArgs e)
        {
            program.ShowCmdLineWindow();
        }

        private void menu_ShowCmdListWindow_Click(object sender, EventArgs e)
        {
            program.ShowCmdListWindow();
        }

        private void menu_ShowConfigWindow_Click(object sender, EventArgs e)
        {
            program.ShowConfigWindow();
        }

        private void menu_Exit_Click(object sender, EventArgs e)
        {
            program.Shutdown();
        }

        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            // Other buttons do nothing here; a right click opens the context menu instead.
            if (e.Button == MouseButtons.Left)
            {
                program.ShowCmdLineWindow();
            }
        }
    }
}
