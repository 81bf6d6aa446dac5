/*
 * Shows error messages as a stack of lines that each disappear after ShowErrorTime. Create
 * subscribes the view to the logic's Error event, so every reported error becomes an AddMessage
 * call. Each message adds a CmdLineErrorLine, trims the oldest lines to MaxLine, schedules its own
 * removal on the main thread, and plays the system Hand sound.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FrozenLib;
using FrozenLib.Threading;
using O2Lib.Components;

namespace O2Lib.UI.Controls
{
    /// <summary>Interaction logic for CmdLineErrorView.xaml</summary>
    public partial class CmdLineErrorView : UserControl
    {
        private readonly IMainThread main;
        /// <summary>
        /// The value is copied onto each line when it is added, so a later change does not restyle
        /// lines already shown.
        /// </summary>
        public static readonly DependencyProperty LineBackgroundProperty =
            DependencyProperty.Register("LineBackground", typeof (Brush), typeof (CmdLineErrorView),
                new UIPropertyMetadata(Brushes.Transparent));

        private int maxLine;

        /// <summary>
        /// Read when a message is added; changing it affects only later messages.
        /// </summary>
        private TimeSpan showErrorTime = TimeSpan.FromSeconds(5);

        public CmdLineErrorView(IMainThread main)
        {
            if (main == null)
                throw new ArgumentNullException("main");
            this.main = main;

            InitializeComponent();
        }

        public static CmdLineErrorView Create<TUITabs, TOpCmdLine>(IMainThread main,
                                                                   OpCmdLineTabsLogic<TUITabs, TOpCmdLine> logic)
            where TUITabs : UITabs<TOpCmdLine>
            where TOpCmdLine : OpCmdLine<CmdLine>, IUITab
        {
            var view = new CmdLineErrorView(main);
            // The view handles only errors raised after this subscription.
            logic.Error += view.logic_Error;
            return view;
        }

        void logic_Error(object sender, MessageEventArgs e)
        {
            AddMessage(e.Message);
        }

        public Brush LineBackground
        {
            get { return (Brush) GetValue(LineBackgroundProperty); }
            set { SetValue(LineBackgroundProperty, value); }
        }

        public void AddMessage(string message)
        {
            var line = new CmdLineErrorLine();
            line.Message = message;
            line.Background = LineBackground;
            layoutRoot.Children.Add(line);
            // With MaxLine set, the oldest lines go first; 0 keeps them all.
            while (maxLine > 0 && layoutRoot.Children.Count > maxLine)
                layoutRoot.Children.RemoveAt(0);
            // Each line schedules its own removal independently, so lines leave in the order they
            // were added, ShowErrorTime apart from their arrival.
            main.QueueWorkAt(() => { layoutRoot.Children.Remove(line); }, showErrorTime, false);
            SystemSounds.Hand.Play();
        }

        public int MaxLine
        {
            get { return maxLine; }
            set { maxLine = value; }
        }

        public TimeSpan ShowErrorTime
        {
            get { return showErrorTime; }
            set { showErrorTime = value; }
        }
    }
}
