using System;
using System.Windows;
using System.Windows.Controls;

namespace O2Handler.Wpf
{
    /// <summary>
    /// HiddenOwnerWindow.xaml 
    /// </summary>
    public partial class HiddenOwnerWindow : Window
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public HiddenOwnerWindow()
        {
            InitializeComponent();
            // Closing is cancelled so the owner window outlives everything it owns; Attach lifts
            // this and closes it when the owned window has closed.
            this.Closing += new System.ComponentModel.CancelEventHandler( HiddenOwnerWindow_Closing );
            // Showing once creates the native window handle, then hiding keeps it off screen and
            // off the taskbar while still usable as an owner.
            this.Show();
            this.Hide();
        }

        private void HiddenOwnerWindow_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            e.Cancel = true;
        }

        /// <summary>
        /// 指定した Window にダミー Window をオーナーとして設定します。
        /// </summary>
        public static void Attach( Window window )
        {
            if ( window == null ) throw new ArgumentNullException( "window" );
            HiddenOwnerWindow owner = new HiddenOwnerWindow();
            window.Owner = owner;

            // The hidden owner is released when the owned window closes, so each Attach leaves no
            // extra window behind.
            window.Closed += ( sender, e ) =>
            {
                owner.Closing -= owner.HiddenOwnerWindow_Closing;
                owner.Close();
            };
        }
    }
}
