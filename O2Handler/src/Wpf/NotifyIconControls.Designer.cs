using FrozenLib.Wpf;
using System.Windows;

namespace O2Handler.Wpf
{
    public partial class NotifyIconControls : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナ生成のコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyIconControls));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyIconMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menu_ShowCmdLineWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_ShowCmdListWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_ShowConfigWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_Sep1 = new System.Windows.Forms.ToolStripSeparator();
            this.menu_Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIconMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.notifyIconMenu;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "O2Handler";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
            // 
            // notifyIconMenu
            // 
            this.notifyIconMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menu_ShowCmdLineWindow,
            this.menu_ShowCmdListWindow,
            this.menu_ShowConfigWindow,
            this.menu_Sep1,
            this.menu_Exit});
            this.notifyIconMenu.Name = "notifyIconMenu";
            this.notifyIconMenu.Size = new System.Drawing.Size(150, 98);
            // 
            // menu_ShowCmdLineWindow
            // 
            this.menu_ShowCmdLineWindow.Name = "menu_ShowCmdLineWindow";
            this.menu_ShowCmdLineWindow.Size = new System.Drawing.Size(149, 22);
            this.menu_ShowCmdLineWindow.Text = "表示(&V)...";
            this.menu_ShowCmdLineWindow.Click += new System.EventHandler(this.menu_ShowCmdLineWindow_Click);
            // 
            // menu_ShowCmdListWindow
            // 
            this.menu_ShowCmdListWindow.Name = "menu_ShowCmdListWindow";
            this.menu_ShowCmdListWindow.Size = new System.Drawing.Size(149, 22);
            this.menu_ShowCmdListWindow.Text = "コマンド一覧(&L)...";
            this.menu_ShowCmdListWindow.Click += new System.EventHandler(this.menu_ShowCmdListWindow_Click);
            // 
            // menu_ShowConfigWindow
            // 
            this.menu_ShowConfigWindow.Name = "menu_ShowConfigWindow";
            this.menu_ShowConfigWindow.Size = new System.Drawing.Size(149, 22);
            this.menu_ShowConfigWindow.Text = "設定(&C)...";
            this.menu_ShowConfigWindow.Click += new System.EventHandler(this.menu_ShowConfigWindow_Click);
            // 
            // menu_Sep1
            // 
            this.menu_Sep1.Name = "menu_Sep1";
            this.menu_Sep1.Size = new System.Drawing.Size(146, 6);
            // 
            // menu_Exit
            // 
            this.menu_Exit.Name = "menu_Exit";
            this.menu_Exit.Size = new System.Drawing.Size(149, 22);
            this.menu_Exit.Text = "終了(&X)";
            this.menu_Exit.Click += new System.EventHandler(this.menu_Exit_Click);
            // 
            // NotifyIconControls
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "NotifyIconControls";
            this.notifyIconMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip notifyIconMenu;
        private System.Windows.Forms.ToolStripMenuItem menu_ShowCmdLineWindow;
        private System.Windows.Forms.ToolStripMenuItem menu_ShowCmdListWindow;
        private System.Windows.Forms.ToolStripMenuItem menu_ShowConfigWindow;
        private System.Windows.Forms.ToolStripSeparator menu_Sep1;
        private System.Windows.Forms.ToolStripMenuItem menu_Exit;
    }
}
