using CustomWindow;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WT_CAN_Setting
{
    public partial class CustomProgressDialog : EssentialWindow, IBusyIndicator
    {
        private LoadingWaitWindow loadingWaitWnd;
        private LoadingProgressWindow loadingProgressWnd;
        private Visibility closeButtonVisible;

        /// <summary>
        /// OK Clicked Event
        /// </summary>
        public OkClickedHandler OkClicked;

        /// <summary>
        /// Ok&CancelButton是否显示
        /// </summary>
        public Visibility OkCancelButtonVisible { get; private set; }

        /// <summary>
        /// CloseButton是否显示
        /// </summary>
        public Visibility CloseButtonVisible
        {
            get { return closeButtonVisible; }
            set
            {
                closeButtonVisible = value;
                // The row keeps 48 pixels while any button is visible. With none visible it
                // shrinks to a 10-pixel margin.
                if ((closeButtonVisible == Visibility.Visible) || (OkCancelButtonVisible == Visibility.Visible))
                {
                    buttonRow.Height = new GridLength(48, GridUnitType.Pixel);
                }
                else
                {
                    buttonRow.Height = new GridLength(10, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">所属Window</param>
        /// <param name="title">标题</param>
        /// <param name="confirm">确认标识</param>
        /// <param name="content">User内容</param>
        /// <param name="OkClicked">OKButtonクリック时的处理</param>
        public CustomProgressDialog(Window owner, String title, bool confirm, UserControl content, OkClickedHandler OkClicked = null)
        {
            // Must run first, because buttonRow, the buttons and contentPanel are created here.
            this.InitializeComponent();

            this.btnOk.Content = Resource.IDS_Ok;
            this.btnCancel.Content = Resource.IDS_Cancel;
            this.btnClose.Content = Resource.IDS_Close;
            this.DataContext = this;
            MinimizeButtonState = WindowButtonState.Hidden;
            MaximizeButtonState = WindowButtonState.Hidden;

            Owner = owner;
            Title = title;
            // OkCancelButtonVisible must be assigned before CloseButtonVisible, because the
            // CloseButtonVisible setter reads it to size the button row.
            OkCancelButtonVisible = confirm ? Visibility.Visible : Visibility.Collapsed;
            CloseButtonVisible = confirm ? Visibility.Collapsed : Visibility.Visible;
            contentPanel.Children.Add(content);
            this.OkClicked = OkClicked;
        }

        /// <summary>
        /// Loaded初始化处理
        /// </summary>
        /// <param name="sender">隐式声明</param>
        /// <param name="e">隐式声明</param>
        private void EssentialWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The wait window is only created once the dialog has loaded, so ShowBusyIndicator
            // must not run before Loaded.
            loadingWaitWnd = new LoadingWaitWindow();
            loadingWaitWnd.Owner = this;
            // Moves keyboard focus to the first focusable element, normally inside the user
            // content.
            this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
        }

        /// <summary>
        /// 设置WindowButtonの占位标签
        /// </summary>
        /// <returns>WindowButtonの占位标签</returns>
        protected override Decorator GetWindowButtonsPlaceholder()
        {
            return WindowButtonsPlaceholder;
        }

        /// <summary>
        /// 拖拽Window
        /// </summary>
        /// <param name="sender">隐式声明</param>
        /// <param name="e">隐式声明</param>
        private void Header_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// OKButtonのClick事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Boolean ret = true;
            // Focusing OK first takes focus out of the content. Bindings that update their source
            // on lost focus then push their values before OkClicked reads them.
            this.btnOk.Focus();
            if (OkClicked != null)
            {
                // A false return from the handler keeps the dialog open, for example when the
                // handler's own validation fails.
                ret = OkClicked(this);
            }
            if (ret)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// SetOKButton是否Enable
        /// </summary>
        /// <param name="canClick">Set项目</param>
        public void SetEnable(bool canClick)
        {
            this.btnOk.IsEnabled = canClick;
        }

        /// <summary>
        /// Window关闭时的处理
        /// </summary>
        /// <param name="sender">隐式声明</param>
        /// <param name="e">隐式声明</param>
        private void EssentialWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Detaches the content so the same UserControl can be placed in another parent later.
            // A WPF element can have only one logical parent.
            this.contentPanel.Children.Clear();
        }

        /// <summary>
        /// CancelButtonの Click事件
        /// </summary>
        /// <param name="sender">隐式声明</param>
        /// <param name="e">隐式声明</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// CloseButtonの Click事件
        /// </summary>
        /// <param name="sender">隐式声明</param>
        /// <param name="e">隐式声明</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 显示繁忙窗口
        /// </summary>
        public void ShowBusyIndicator()
        {
            // The indicator methods queue their work on the dialog's dispatcher with BeginInvoke.
            // They return at once, and the queued actions run in call order on the UI thread.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                loadingWaitWnd.Owner = this;
                loadingWaitWnd.Show();
                loadingWaitWnd.Start();
                // Need to disable this window	
                this.IsEnabled = false;

            }), System.Windows.Threading.DispatcherPriority.Normal, null);
        }

        /// <summary>
        /// 隐藏繁忙窗口
        /// </summary>
        public void HideBusyIndicator()
        {
            // IsEnabled is read on the UI thread after the work queued before this call, so a
            // show issued earlier has disabled the window by then.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (!this.IsEnabled)
                {
                    loadingWaitWnd.Stop();
                    loadingWaitWnd.Hide();

                    // Re-enable this window and make it active
                    this.IsEnabled = true;
                    this.Activate();
                    this.Focus();
                }
            }), System.Windows.Threading.DispatcherPriority.Normal, null);
        }

        /// <summary>
        /// 显示Load进度条窗口
        /// </summary>
        /// <param name="tip">提示</param>
        public void ShowProgressIndicator(string tip)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Each call creates a new progress window that starts at zero.
                loadingProgressWnd = new LoadingProgressWindow();
                loadingProgressWnd.Owner = this;
                loadingProgressWnd.Setup(tip);
                loadingProgressWnd.Show();

                // Need to disable this window	
                this.IsEnabled = false;

            }), System.Windows.Threading.DispatcherPriority.Normal, null);
        }

        /// <summary>
        /// 隐藏Load进度条窗口
        /// </summary>
        public void HideProgressIndicator()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Closed, not hidden, since each show makes a new progress window.
                if (loadingProgressWnd != null)
                {
                    loadingProgressWnd.Close();
                }
                // With the reference cleared, later UpdateProgressIndicator calls do nothing until
                // the next ShowProgressIndicator.
                loadingProgressWnd = null;

                // Re-enable this window and make it active
                this.IsEnabled = true;
                // The dialog is re-enabled and activated even if no progress window was showing.
                this.Activate();
                this.Focus();
            }), System.Windows.Threading.DispatcherPriority.Normal, null);
        }

        /// <summary>
        /// 更新Load进度条窗口
        /// </summary>
        /// <param name="progress">を数值</param>
        /// <param name="tip">提示</param>
        public void UpdateProgressIndicator(int progress, string tip = "")
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (loadingProgressWnd != null)
                {
                    // The value goes straight to a bar whose range is 0 to 100.
                    loadingProgressWnd.UpdateProgress(progress, tip);
                }
            }), System.Windows.Threading.DispatcherPriority.Normal, null);
        }
    }
}
