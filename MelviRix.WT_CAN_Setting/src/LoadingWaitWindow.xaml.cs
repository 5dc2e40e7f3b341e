/*
 * A spinning busy-indicator window made of nine ellipses on a circle. HandleLoaded places the
 * ellipses once. Start centers the window over its owner and starts a timer whose ticks rotate the
 * spinner, and Stop, also called on unload, halts it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// LoadingWaitWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingWaitWindow : Window
    {
        private readonly DispatcherTimer animationTimer;
        public LoadingWaitWindow()
        {
            this.InitializeComponent();
            // ContextIdle priority runs ticks only after higher-priority UI work, so the spinner
            // yields to layout and input.
            animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            // At 75 ms per tick and 36 degrees per tick, one full turn takes ten ticks, or 750 ms.
            animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
        }

        public void Start()
        {
            if (this.Owner != null)
            {
                System.Drawing.Rectangle windowSize = GetWindowRectangle(this.Owner);
                Double x = windowSize.Left + (windowSize.Width / 2);
                Double y = windowSize.Top + (windowSize.Height / 2);

                this.Left = x - (this.Width / 2);
                this.Top = y - (this.Height / 2);
            }
            // Each Start adds one Tick handler and each Stop removes one, so calls must be paired.
            // A second Start without a Stop would attach the handler twice.
            animationTimer.Tick += HandleAnimationTick;
            animationTimer.Start();
        }

        public void Stop()
        {
            animationTimer.Stop();
            animationTimer.Tick -= HandleAnimationTick;
        }

        void HandleAnimationTick(object sender, EventArgs e)
        {
            // The modulo keeps the angle between 0 and 359, so 324 plus 36 wraps to 0.
            SpinnerRotate.Angle = (SpinnerRotate.Angle + 36) % 360;
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            const double offset = Math.PI;
            // The circle is split into ten 36-degree slots, but only nine ellipses fill them,
            // which leaves one gap in the ring.
            const double step = Math.PI * 2 / 10.0;

            SetPosition(C0, offset, 0.0, step);
            SetPosition(C1, offset, (1.0), step);
            SetPosition(C2, offset, (2.0), step);
            SetPosition(C3, offset, (3.0), step);
            SetPosition(C4, offset, (4.0), step);
            SetPosition(C5, offset, (5.0), step);
            SetPosition(C6, offset, (6.0), step);
            SetPosition(C7, offset, (7.0), step);
            SetPosition(C8, offset, (8.0), step);
        }

        void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step)
        {
            // Places the ellipse on a circle of radius 50 centred at (50, 50). With offset pi, C0
            // lands at (50, 0), the top, and C1 at about (20.6, 9.5).
            ellipse.SetValue(Canvas.LeftProperty, 50.0 + Math.Sin(offset + posOffSet * step) * 50.0);
            ellipse.SetValue(Canvas.TopProperty, 50 + Math.Cos(offset + posOffSet * step) * 50.0);
        }

        /// <summary>
        /// Specialized GetWindowRectangle for the WPF Window that supports MultiMonitors
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        private static System.Drawing.Rectangle GetWindowRectangle(Window w)
        {
            if (w.WindowState == WindowState.Maximized)
            {
                return System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(w).Handle).WorkingArea;
            }
            return new System.Drawing.Rectangle((int)w.Left, (int)w.Top, (int)w.ActualWidth, (int)w.ActualHeight);
        }
    }
}
