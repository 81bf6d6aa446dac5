/*
 * Shows command-line status as a tabs mark and a running indicator, hiding itself when neither has
 * anything to show. The non-generic base holds the XAML and a Create factory. The generic subclass
 * places a UITabsView and a CmdLineRunningView, both 12 pixels, into the two content hosts. It
 * copies the logic's Running and Limited state into the indicator whenever either changes. When
 * ShowTabsTime is null the control is always visible. Otherwise it is visible while running, or
 * for ShowTabsTime after each tabs-mark update, with each update restarting that timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using FrozenLib;
using FrozenLib.Threading;
using O2Lib.Components;

namespace O2Lib.UI.Controls
{
    public partial class CmdLineStatusView : UserControl
    {
        public CmdLineStatusView()
        {
            InitializeComponent();
        }

        public static CmdLineStatusView<TUITabs, TOpCmdLine> Create<TUITabs, TOpCmdLine>(IMainThread main,
                                                                                         OpCmdLineTabsLogic<TUITabs, TOpCmdLine> logic)
            where TUITabs : UITabs<TOpCmdLine>
            where TOpCmdLine : OpCmdLine<CmdLine>, IUITab
        {
            return new CmdLineStatusView<TUITabs, TOpCmdLine>(main, logic);
        }
    }

    public class CmdLineStatusView<TUITabs, TOpCmdLine> : CmdLineStatusView
        where TUITabs : UITabs<TOpCmdLine>
        where TOpCmdLine : OpCmdLine<CmdLine>, IUITab
    {
        private UITabsView<TOpCmdLine> uiTabsView;
        private CmdLineRunningView runningView;
        private OpCmdLineTabsLogic<TUITabs, TOpCmdLine> logic;
        /// <summary>
        /// Null means the control stays visible at all times and no hide timer is used.
        /// </summary>
        private TimeSpan? showTabsTime = null;
        private IMainThread main;
        /// <summary>
        /// Set by each tabs-mark update and cleared when the hide timer fires.
        /// </summary>
        bool tabsMarkVisible;
        /// <summary>
        /// Pending hide from the last update. It is cancelled on the next update, so only the
        /// latest timer can hide the mark.
        /// </summary>
        private ICancelable tabsMarkHide;

        public CmdLineStatusView(IMainThread main, OpCmdLineTabsLogic<TUITabs, TOpCmdLine> logic)
        {
            this.logic = logic;
            this.main = main;
            logic.RunningChanged += logic_StatusChanged;
            logic.LimitedChanged += logic_StatusChanged;
            uiTabsView = new UITabsView<TOpCmdLine>(logic.UITabs, size);
            uiTabsView.TabsMarkUpdated += uiTabsView_TabsMarkUpdated;
            tabsViewOwner.Content = uiTabsView;
            runningView = new CmdLineRunningView(size);
            runningViewOwner.Content = runningView;
            // UpdateStatusView recomputes this straight away; with ShowTabsTime still null the
            // control ends up Visible.
            Visibility = Visibility.Collapsed;
            UpdateStatusView();
        }

        public TimeSpan? ShowTabsTime
        {
            get { return showTabsTime; }
            // Setting a time does not start a timer. A mark that is already visible stays until
            // the next update schedules a hide.
            set {
                showTabsTime = value;
                UpdateVisivility();
            }
        }

        void logic_StatusChanged(object sender, EventArgs e)
        {
            UpdateStatusView();
        }

        void uiTabsView_TabsMarkUpdated(object sender, EventArgs e)
        {
            tabsMarkVisible = true;
            UpdateVisivility();

            if (tabsMarkHide != null)
                tabsMarkHide.Cancel();
            // With no ShowTabsTime no hide is scheduled and tabsMarkVisible stays true, which does
            // not matter because the control is visible anyway.
            if (showTabsTime != null)
                tabsMarkHide = main.QueueWorkAt(TabsMarkHide, showTabsTime.Value, false);
        }

        /// <summary>
        /// Pixel size shared by the tabs view and the running indicator.
        /// </summary>
        const int size = 12;

        private void UpdateStatusView()
        {
            // Limited is set before Running so that Running's UpdateView sees the current Limited
            // value and does not restart the animation from a stale one.
            runningView.Limited = logic.Limited;
            runningView.Running = logic.Running;
            UpdateVisivility();
        }

        private void UpdateVisivility()
        {
            // Hidden only when a timeout is configured, no mark is showing and nothing is running.
            if (showTabsTime == null || tabsMarkVisible || logic.Running)
                Visibility = Visibility.Visible;
            else
                Visibility = Visibility.Collapsed;
        }

        void TabsMarkHide()
        {
            tabsMarkVisible = false;
            UpdateVisivility();
        }

        /// <summary>
        /// Adds an outline rectangle with the highlight stroke at (x, y) on the canvas and returns
        /// it.
        /// </summary>
        private static Rectangle CreateRectangle(Canvas parent, double x, double y, double w, double h)
        {
            var rt = new Rectangle();
            rt.Width = w;
            rt.Height = h;
            Canvas.SetLeft(rt, x);
            Canvas.SetTop(rt, y);
            rt.Stroke = SystemColors.HighlightBrush;
            parent.Children.Add(rt);
            return rt;
        }
    }
}
