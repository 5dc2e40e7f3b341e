/*
 * A modal dialog wraps any content control with up to three labelled buttons, and static helpers
 * use it to show coded messages, errors and warnings. The helpers look up localized text for a
 * code and append the code with a letter prefix. They then place the text in a MessagePanel and
 * call ShowDialog, which blocks until the dialog closes. A button click runs that button's
 * optional handler, and the dialog closes only if the handler allows it. Before closing, the click
 * records which button was used in ClickedButton, which the bool-returning helpers read after
 * ShowDialog returns.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CustomWindow;

namespace MelviRix.Message
{
    /// <summary>
    /// MessageDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MessageDialog : EssentialWindow
    {
        /// <summary>
        /// Every static helper applies this fixed size to the dialogs it creates.
        /// </summary>
        public const int suitableWidth = 400;
        public const int suitableHeight = 220;

        /// <summary>
        /// A handler returning false keeps the dialog open; a null handler lets the button close
        /// it.
        /// </summary>
        private BtnClickedHandler btn01Clicked;
        private BtnClickedHandler btn02Clicked;
        private BtnClickedHandler btn03Clicked;

        /// <summary>
        /// Set only when a button click closes the dialog; if the window closes any other way it
        /// keeps its default value.
        /// </summary>
        public MessageBtns ClickedButton;

        public MessageDialog(Window owner, string title, string btn01Label, string btn02Label, string btn03Label, UserControl content, 
                             BtnClickedHandler btn01Clicked = null, BtnClickedHandler btn02Clicked = null, BtnClickedHandler btn03Clicked = null)
        {
            InitializeComponent();

            btn01.Content = btn01Label;
            btn02.Content = btn02Label;
            btn03.Content = btn03Label;

            // Passing "" collapses a button; a null label would throw here, so labels must not be
            // null.
            btn01.Visibility = btn01Label.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            btn02.Visibility = btn02Label.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            btn03.Visibility = btn03Label.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

            MinimizeButtonState = WindowButtonState.Hidden;
            MaximizeButtonState = WindowButtonState.Hidden;

            Owner = owner;
            Title = title;

            contentPanel.Children.Add(content);

            this.btn01Clicked = btn01Clicked;
            this.btn02Clicked = btn02Clicked;
            this.btn03Clicked = btn03Clicked;

            // Binding to itself lets the XAML read this window's own members.
            this.DataContext = this;
        }

        /// <summary>
        /// Only the first button is toggled; the other two stay as they are.
        /// </summary>
        public void SetEnable(bool canClick)
        {
            btn01.IsEnabled = canClick;
        }
        public static string GetMessage(MessageCode code, params object[] args)
        {
            string message;
            // With no arguments the resource text is used unformatted, so braces in it are not
            // treated as placeholders.
            if (args.Count() > 0)
            {
                message = String.Format(ResourceHelper.Helper.GetString(code), args); 
            }
            else
            {
                message = ResourceHelper.Helper.GetString(code);
            }

            // A code valued 12 gives text ending in "(M12)".
            message += String.Format("(M{0})", (int)code);

            return message;
        }

        #region Message Dialog

        public static void ShowMessage(Window owner, string message)
        {
            MessagePanel panel = new MessagePanel(MessageType.Information, message);
            // A single Close button; the two empty labels collapse the other buttons.
            MessageDialog dialog = new MessageDialog(owner, panel.DialogTitle, Resource.IDS_Close, "", "", panel);
            dialog.Width = suitableWidth;
            dialog.Height = suitableHeight;
            dialog.ShowDialog();
        }

        public static void ShowError(Window owner, string message)
        {
            MessagePanel panel = new MessagePanel(MessageType.Error, message);
            MessageDialog dialog = new MessageDialog(owner, panel.DialogTitle, Resource.IDS_Close, "", "", panel);
            dialog.Width = suitableWidth;
            dialog.Height = suitableHeight;
            dialog.ShowDialog();
        }

        public static bool ShowWarning(Window owner, string message)
        {
            MessagePanel panel = new MessagePanel(MessageType.Warning, message);
            // Returns true only when OK (the first button) closed the dialog; Cancel or any other
            // close gives whatever ClickedButton holds.
            MessageDialog dialog = new MessageDialog(owner, panel.DialogTitle, Resource.IDS_OK, Resource.IDS_Cancel, "", panel);
            dialog.Width = suitableWidth;
            dialog.Height = suitableHeight;
            dialog.ShowDialog();

            return dialog.ClickedButton == MessageBtns.Button01;
        }


        /// <summary>
        /// Builds the same text as GetMessage, then shows it as information.
        /// </summary>
        public static void ShowMessage(Window owner, MessageCode code, params object[] args)
        {
            string message;
            if (args.Count() > 0)
            {
                message = String.Format(ResourceHelper.Helper.GetString(code), args); 
            }
            else
            {
                message = ResourceHelper.Helper.GetString(code);
            }

            message += String.Format("(M{0})", (int)code);

            MessageDialog.ShowMessage(owner, message);
        }

        public static bool ShowMessageWithConfirm(Window owner, MessageCode code, params object[] args)
        {
            string message = GetMessage(code, args);
            MessagePanel panel = new MessagePanel(MessageType.Information, message);
            MessageDialog dialog = new MessageDialog(owner, panel.DialogTitle, Resource.IDS_OK, Resource.IDS_Cancel, "", panel);
            dialog.Width = suitableWidth;
            dialog.Height = suitableHeight;
            dialog.ShowDialog();

            return dialog.ClickedButton == MessageBtns.Button01;
        }

        /// <summary>
        /// The result is the checkbox state, not which button was pressed; the dialog has only
        /// Close.
        /// </summary>
        public static bool ShowMessageWithHideNext(Window owner, MessageCode code)
        {
            // No arguments are passed, so the resource text is used unformatted.
            string message = GetMessage(code);
            MessagePanel panel = new MessagePanel(MessageType.Information, message);
            panel.IsOptionVisible = true;
            panel.IsOptionChecked = false;
            MessageDialog dialog = new MessageDialog(owner, panel.DialogTitle, Resource.IDS_Close, "", "", panel);
            dialog.Width = suitableWidth;
            dialog.Height = suitableHeight;
            dialog.ShowDialog();

            return panel.IsOptionChecked;
        }

        public static void ShowError(Window owner, ErrorCode code, params object[] args)
        {
            string message;
            if (args.Count() > 0)
            {
                message = String.Format(ResourceHelper.Helper.GetString(code), args); 
            }
            else
            {
                message = ResourceHelper.Helper.GetString(code);
            }

            // Errors carry an E prefix: a code valued 5 gives "(E5)".
            message += String.Format("(E{0})", (int)code);

            MessageDialog.ShowError(owner, message);
        }

        public static bool ShowWarning(Window owner, WarningCode code, params object[] args)
        {
            string message;
            if (args.Count() > 0)
            {
                message = String.Format(ResourceHelper.Helper.GetString(code), args);
            }
            else
            {
                message = ResourceHelper.Helper.GetString(code);
            }

            // Warnings carry a W prefix, and the result is true only when OK was clicked.
            message += String.Format("(W{0})", (int)code);

            return MessageDialog.ShowWarning(owner, message);
        }

        #endregion

        private void EssentialWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Moves keyboard focus to the next focusable element once the window has loaded.
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove needs the left button held, so moves without it are ignored.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void btn01_Click(object sender, RoutedEventArgs e)
        {
            bool close = true;

            // Taking focus first makes any focused control in the content lose focus before the
            // handler runs.
            btn01.Focus();
            if (btn01Clicked != null)
            {
                close = btn01Clicked(this);
            }

            if (close == true)
            {
                ClickedButton = MessageBtns.Button01;
                this.Close();
                // The owner must not be null, or this call throws after the dialog has closed.
                this.Owner.Activate();
            }
        }

        private void btn02_Click(object sender, RoutedEventArgs e)
        {
            bool close = true;

            btn02.Focus();
            if (btn02Clicked != null)
            {
                close = btn02Clicked(this);
            }

            if (close == true)
            {
                ClickedButton = MessageBtns.Button02;
                this.Close();
                this.Owner.Activate();
            }
        }

        private void btn03_Click(object sender, RoutedEventArgs e)
        {
            bool close = true;

            btn03.Focus();
            if (btn03Clicked != null)
            {
                close = btn03Clicked(this);
            }

            if (close == true)
            {
                ClickedButton = MessageBtns.Button03;
                this.Close();
                this.Owner.Activate();
            }
        }

        /// <summary>
        /// Gives the base window the element in which to place its window buttons.
        /// </summary>
        protected override System.Windows.Controls.Decorator GetWindowButtonsPlaceholder()
        {
            return this.WindowButtonsPlaceholder;
        }
    }
}
