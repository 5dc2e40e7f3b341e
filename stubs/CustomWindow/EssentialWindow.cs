// Stand-in for CustomWindow's EssentialWindow: a borderless window whose minimize,
// maximize/restore and close buttons go into the decorator that GetWindowButtonsPlaceholder()
// returns. Only the members the program's windows use are here.
using System.Windows;
using System.Windows.Controls;

namespace CustomWindow
{
    public enum WindowButtonState
    {
        Visible,
        Hidden
    }

    public class EssentialWindow : Window
    {
        private readonly Button minimizeButton = new Button { Content = "—", Width = 30 };
        private readonly Button maximizeButton = new Button { Content = "□", Width = 30 };
        private readonly Button closeButton = new Button { Content = "✕", Width = 30 };
        private WindowButtonState minimizeButtonState = WindowButtonState.Visible;
        private WindowButtonState maximizeButtonState = WindowButtonState.Visible;

        public WindowButtonState MinimizeButtonState
        {
            get { return minimizeButtonState; }
            set
            {
                minimizeButtonState = value;
                minimizeButton.Visibility = value == WindowButtonState.Visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public WindowButtonState MaximizeButtonState
        {
            get { return maximizeButtonState; }
            set
            {
                maximizeButtonState = value;
                maximizeButton.Visibility = value == WindowButtonState.Visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public EssentialWindow()
        {
            WindowStyle = WindowStyle.None;
            minimizeButton.Click += (s, e) => WindowState = WindowState.Minimized;
            maximizeButton.Click += (s, e) => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            closeButton.Click += (s, e) => Close();
            StateChanged += (s, e) => maximizeButton.Content = WindowState == WindowState.Maximized ? "❐" : "□";
            Loaded += (s, e) =>
            {
                Decorator placeholder = GetWindowButtonsPlaceholder();
                if (placeholder != null && placeholder.Child == null)
                {
                    StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
                    // A pressed button captures the mouse; its MouseMove must not reach the header,
                    // whose DragMove would take the button-up and so the click.
                    buttons.MouseMove += (s2, e2) => e2.Handled = true;
                    buttons.Children.Add(minimizeButton);
                    buttons.Children.Add(maximizeButton);
                    buttons.Children.Add(closeButton);
                    placeholder.Child = buttons;
                }
            };
        }

        /// <summary>
        /// The decorator in the window's own header that takes the window buttons.
        /// </summary>
        protected virtual Decorator GetWindowButtonsPlaceholder()
        {
            return null;
        }
    }
}
