/*
 * Shows the current local date and time in a text box and refreshes it about once a second while
 * the control is loaded. A System.Threading timer fires the ticks on a pool thread, and each tick
 * is passed to the dispatcher, because only the UI thread may touch the text box. Unloading
 * disposes the timer, and loading again creates a new one.
 */
using O2Handler.Components;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace O2Handler.VisualTools
{
    public partial class ClockControl : INodeLineUI
    {
        private Timer timer;

        public ClockControl()
        {
            InitializeComponent();
            this.Loaded += this_Loaded;
            this.Unloaded += this_Unloaded;
        }

        void INodeLineUI.SetSelected(bool value) { }
        System.Windows.UIElement INodeLineUI.Element { get { return this; } }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // After an Unloaded event the timer is null, so a later Loaded event creates a new
            // one.
            if (timer == null)
            {
                this.timer = new Timer(Callback, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            }

            UpdateDisplay();
        }

        private void this_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        private void Callback(object state)
        {
            Action act = this.UpdateDisplay;
            // Runs at Background priority on the UI thread, after the more urgent UI work.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, act);
        }

        private void UpdateDisplay()
        {
            // An update already queued when the control unloads finds the timer null and does
            // nothing.
            if (timer == null) return;

            var now = DateTime.Now;
            textBox_Value.Text = now.ToString("yyyy/MM/dd HH:mm:ss");
            // Realigns the ticks to whole seconds. For example, at 12:00:05.350 the next tick is
            // due in 650 ms, near 12:00:06.000. Drift of 100 ms or less is left as it is.
            if (now.Millisecond > 100)
            {
                timer.Change(TimeSpan.FromMilliseconds(1000 - now.Millisecond), TimeSpan.FromSeconds(1));
            }
        }
    }
}
