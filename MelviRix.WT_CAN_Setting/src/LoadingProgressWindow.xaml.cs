/*
 * A progress-bar window with a tip label that its owning dialog creates, centers and updates.
 * Setup centers it over the owner and resets the bar, and UpdateProgress moves the bar and
 * optionally changes the tip.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// LoadingProgressWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingProgressWindow : Window
    {
        public LoadingProgressWindow()
        {
            this.InitializeComponent();
        }

        public void Setup(string tip)
        {
            // Centering needs Owner to be set before Setup; otherwise the window keeps its own
            // position. With the owner at Left 100 and 800 wide, and this window 300 wide, x is
            // 500 and Left becomes 350.
            if (this.Owner != null)
            {
                System.Drawing.Rectangle windowSize = GetWindowRectangle(this.Owner);
                Double x = windowSize.Left + (windowSize.Width / 2);
                Double y = windowSize.Top + (windowSize.Height / 2);

                this.Left = x - (this.Width / 2);
                this.Top = y - (this.Height / 2);
            }
            this.progressBar.Value = 0;
            this.labelTip.Content = tip;
        }

        public void UpdateProgress(int progress, string tip = "")
        {
            this.progressBar.Value = progress;
            // An empty tip keeps the previous label text.
            if (tip != "")
            {
                this.labelTip.Content = tip;
            }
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
                // For a maximized owner, the working area of the monitor that holds it is used as
                // the rectangle.
                return System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(w).Handle).WorkingArea;
            }
            return new System.Drawing.Rectangle((int)w.Left, (int)w.Top, (int)w.ActualWidth, (int)w.ActualHeight);
        } 
    }
}
