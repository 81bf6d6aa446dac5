/*
 * Draws a small square busy indicator whose path corners are driven by an animated angle. A
 * one-second DoubleAnimation from 0 to π runs through a clock applied to the private RectAngle
 * property. OnRectAngleChanged turns that angle into positions for the LT start point and the RB
 * point, sliding them toward each other and across. Running and Limited decide visibility and
 * whether the clock restarts. At each completion the clock rewinds to the start and pauses when
 * not running or limited. While running and not limited it goes on from the beginning.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace O2Lib.UI.Controls
{
    /// <summary>Interaction logic for CmdLineRunningView.xaml</summary>
    public partial class CmdLineRunningView : UserControl
    {
        /// <summary>
        /// Animated from 0 to π; each change moves the two path points through OnRectAngleChanged.
        /// </summary>
        private static readonly DependencyProperty RectAngleProperty =
            DependencyProperty.Register("RectAngle", typeof (double), typeof (CmdLineRunningView),
                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnRectAngleChanged));

        private Storyboard storyBoard = new Storyboard();
        private DoubleAnimation animation; 
        private AnimationClock clock;

        public CmdLineRunningView(int size)
        {
            InitializeComponent();
            this.size = size;
            Width = size;
            Height = size;
            // Points sit half a pixel inside the square. For size 12 that gives (11.5,0.5),
            // (11.5,11.5) and (0.5,11.5).
            point_RT.Point = new Point(size - 0.5, 0.5);
            point_RB.Point = new Point(size - 0.5, size - 0.5);
            point_LB.Point = new Point(0.5, size - 0.5);

            
            animation = new DoubleAnimation();
            animation.From = 0;
            animation.To = Math.PI;
            
            animation.Duration = TimeSpan.FromSeconds(1);
            animation.RepeatBehavior = new RepeatBehavior(1.0);

            clock = animation.CreateClock();

            clock.Completed += clock_Completed;
            // From here on the animation clock, not local values, sets RectAngle, so the RB point
            // set above is replaced as soon as the angle changes.
            ApplyAnimationClock(RectAngleProperty, clock);
            UpdateView();
        }

        void clock_Completed(object sender, EventArgs e)
        {
            // Rewinds every time a pass ends. The pause leaves the indicator at its starting shape
            // when it is idle or limited.
            clock.Controller.Seek(new TimeSpan(0), TimeSeekOrigin.BeginTime);
            if (!running || limited)
                clock.Controller.Pause();
        }

        private double size;
        private bool running;
        private bool limited;

        private static void OnRectAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (CmdLineRunningView) d;

            // Maps 0..π onto a sine curve so the points ease in and out. For size 12: at 0, x =
            // 0.5; at π/2, x = 0.5 + 0.5*11 = 6; at π, x = 11.5. LT goes
            // (0.5,0.5)→(6,6)→(11.5,11.5) while RB mirrors it from (11.5,11.5) to (0.5,0.5).
            var angle = ((double) e.NewValue - Math.PI / 2); // -PI/2 ~ PI /2
            var x = 0.5 + (Math.Sin(angle) + 1) / 2 * (view.size - 1);

            view.point_LT.StartPoint = new Point(x, x);
            view.point_RB.Point = new Point(view.size - x, view.size - x);
        }

        public bool Running
        {
            get { return running; }
            set
            {
                running = value;
                UpdateView();
            }
        }

        public bool Limited
        {
            get { return limited; }
            set { 
                limited = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Not running collapses the view. Running and limited shows it without restarting the
        /// clock. Running and not limited shows it and restarts the animation from the beginning.
        /// </summary>
        void UpdateView()
        {
            if (!running)
            {
                Visibility = Visibility.Collapsed;
            }
            else
            {
                if (limited)
                    Visibility = Visibility.Visible;
                else
                {
                    Visibility = Visibility.Visible;
                    // Each Running or Limited assignment that lands here restarts the cycle, even
                    // if it was already playing.
                    clock.Controller.Seek(new TimeSpan(0), TimeSeekOrigin.BeginTime);
                    clock.Controller.Resume();
                }
            }
        }

    }
}
