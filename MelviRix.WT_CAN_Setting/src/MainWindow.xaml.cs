/*
 * Main window of a WPF tool that builds a CAN device configuration and lets the user save it, open
 * it, send it to the device or export it as a DBC file. The constructor sets the culture, loads
 * the project templates and starts the log. The Loaded handler loads the authorization file and
 * the last saved project. If there is no saved project, it opens the new-project dialog instead.
 * The current project is held in the static DeviceConfigFile.deviceUnitSave, and each handler that
 * replaces its device unit then calls channelSelectPanel.Setup and dataModel.UpdateStatusBar. The
 * rest of the file draws the custom window frame: it hooks WM_GETMINMAXINFO for maximizing, and
 * resizes the window from its edge thumbs by hand.
 */
namespace MelviRix.WT_CAN_Setting
{
    //core
    using Log;
    using Message;
    using SerialNo;
    using CANDevice;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;

    //windows wpf
    using System.Windows.Controls.Ribbon;

    //custom
    using CustomWindow;

    public partial class MainWindow : EssentialWindow, IBusyIndicator
    {
        /// <summary>
        /// 語言選項 Language Option
        /// </summary>
        public static SystemLanguage CurrentLanguage = SystemLanguage.Chinese;

        //main data
        private MainDataModel dataModel;
        /// <summary>
        /// Project templates loaded in the constructor from DeviceConfigFile.GetDeviceConfig.
        /// ProjectSettingPanel receives them, and OnViewCommand looks up command lists in them by
        /// device type.
        /// </summary>
        private ProjectSetting projectSetting;
        /// <summary>
        /// Created in EssentialWindow_Loaded, so ShowBusyIndicator and HideBusyIndicator depend on
        /// Loaded having run first.
        /// </summary>
        private LoadingWaitWindow loadingWaitWnd;
        /// <summary>
        /// Null whenever no progress window is open. ShowProgressIndicator makes a new window each
        /// time, and HideProgressIndicator closes it and sets this back to null.
        /// </summary>
        private LoadingProgressWindow loadingProgressWnd;
        private GetCANChannelValidHandler IsCANChannelValidEvent;

        //windows wpf
        private bool mouseDoubleClick;

        //set size
        private System.Windows.Point _mouseStartPosition;
        private System.Windows.Point _windowStartPosition;
        private System.Windows.Size _windowStartSize;
        /// <summary>
        /// Width and height never go below twice this value (6 with 3). SetWindowWidth and
        /// SetWindowHeight use it as their floor.
        /// </summary>
        private int ThumbThickness = 3;
        /// <summary>
        /// InitLanguage calls this with the LCID of the culture it chooses. Native resources loaded
        /// on this thread then use the same language as the managed culture.
        /// </summary>
        [DllImportAttribute("Kernel32.dll", EntryPoint = "SetThreadUILanguage", CharSet = CharSet.Auto)]
        private static extern UInt16 SetThreadUILanguage(UInt16 _languageId);

        /// <summary>
        /// OnOpenIM uses this to open the manual PDF. Following the Win32 convention, a return
        /// value greater than 32 means success.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        #region MaximizeWindow
        #region Structure

        /// <summary>
        /// Same layout as the native POINT, two 32-bit ints in order, so that it marshals inside
        /// MINMAXINFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }
        /// <summary>
        /// The field order must match the native structure, because WmGetMinMaxInfo copies it in
        /// and out of the message memory by position.
        /// </summary>
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }
        /// <summary>
        /// A class rather than a struct, so GetMonitorInfo fills the same instance that the caller
        /// then reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// The native API reads cbSize to check the structure size, so it is set when the
            /// object is constructed, before any call.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }
        // RECT structure required by MONITORINFO
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
            public static readonly RECT Empty = new RECT();
            /// <summary>
            /// Uses the absolute difference, so the width stays positive even if left is greater
            /// than right.
            /// </summary>
            public int Width
            {
                get { return Math.Abs(right - left); }
            }
            public int Height
            {
                get { return bottom - top; }
            }
        }

        /// <summary>
        /// Fills the MONITORINFO passed in with the monitor rectangle and the work-area rectangle.
        /// WmGetMinMaxInfo uses both rectangles.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);
        /// <summary>
        /// WmGetMinMaxInfo calls this with MONITOR_DEFAULTTONEAREST. It then gets a monitor even
        /// when the window does not overlap one.
        /// </summary>
        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        #endregion

        /// <summary>
        /// MainWindow
        /// </summary>
        public MainWindow()
        {
            // The data model must exist before InitLanguage, which stores the loaded ViewSetting
            // in it.
            this.dataModel = new MainDataModel();
            // Runs before InitializeComponent, so the thread culture and FontFamily are already
            // set when the XAML controls are built.
            this.InitLanguage();
            //---------------------------------------------------------------------------------------
            ProjectSetting.LoadSetting(DeviceConfigFile.GetDeviceConfig(), out this.projectSetting);
            //---------------------------------------------------------------------------------------
            this.InitializeComponent();
            // Called after InitializeComponent. It sets the log path and writes the startup entry.
            this.InitializeLogSystem();
            // Whenever the channel panel reports a device unit, the status bar shows that unit's
            // details.
            this.channelSelectPanel.stateBarChangeEvent += new StateBarChangeEvent(
                 delegate (object s, DeviceUnit deviceUnit)
                 {
                     if (this.dataModel != null)
                     {
                         this.dataModel.UpdateStatusBar(deviceUnit);
                     }
                 });
            // Adding the window message hook needs a native handle, and the handle exists only
            // once SourceInitialized fires.
            this.SourceInitialized += win_SourceInitialized;
        }

        /// <summary>
        /// Posted to the Dispatcher, so any thread can call this. The wait window is shown and the
        /// main window disabled on the UI thread.
        /// </summary>
        public void ShowBusyIndicator()
        {
            this.Dispatcher.BeginInvoke(new System.Action(
                   delegate ()
                   {
                       this.loadingWaitWnd.Show();
                       this.loadingWaitWnd.Start();
                       this.IsEnabled = false;
                   }), DispatcherPriority.Normal);
        }

        public void HideBusyIndicator()
        {
            // IsEnabled is read on the UI thread after the work queued before this call, so a
            // ShowBusyIndicator issued earlier has disabled the window by then. A hide while the
            // window is still enabled does nothing.
            this.Dispatcher.BeginInvoke(new System.Action(
                   delegate ()
                   {
                       if (this.IsEnabled) { return; }             //201903030
                       // Stops the wait window before hiding it, the reverse of the Start and Show
                       // order in ShowBusyIndicator.
                       this.loadingWaitWnd.Stop();
                       this.loadingWaitWnd.Hide();
                       this.IsEnabled = true;
                       // Once the window is enabled again, Activate and Focus bring it back to the
                       // front after the owned wait window goes away.
                       this.Activate();                 //20200211 集成 檔案編輯畫面 避免重複顯示問題
                       this.Focus();
                   }), DispatcherPriority.Normal);
        }


        /// <summary>
        /// The new progress window gets this window as its Owner, so it stays in front of the main
        /// window and closes with it.
        /// </summary>
        public void ShowProgressIndicator(string tip)
        {
            this.Dispatcher.BeginInvoke(new System.Action(
                   delegate ()
                   {
                       // A fresh window is made on every call, because HideProgressIndicator
                       // closes the previous one, and a closed WPF window cannot be shown again.
                       this.loadingProgressWnd = new LoadingProgressWindow();
                       this.loadingProgressWnd.Owner = this;
                       this.loadingProgressWnd.Setup(tip);
                       this.loadingProgressWnd.Show();
                       this.IsEnabled = false;                      //20190322
                   }), DispatcherPriority.Normal);
        }

        public void HideProgressIndicator()
        {
            this.Dispatcher.BeginInvoke(new System.Action(
                   delegate ()
                   {
                       // Hiding without a prior Show is tolerated, and the main window is
                       // re-enabled either way. The window is closed, since Show makes a new one.
                       if (this.loadingProgressWnd != null)
                       {
                           this.loadingProgressWnd.Close();
                       }
                       this.loadingProgressWnd = null;
                       this.IsEnabled = true;
                       this.Activate();                    //20200211 集成 檔案編輯畫面 避免重複顯示問題
                       this.Focus();
                   }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Updates that run while no progress window exists are dropped. Calls are queued at the
        /// same priority, so an update issued after ShowProgressIndicator runs after the window has
        /// been created.
        /// </summary>
        public void UpdateProgressIndicator(int progress, string tip = "")
        {
            this.Dispatcher.BeginInvoke(new System.Action(
                   delegate ()
                   {
                       if (this.loadingProgressWnd != null)
                       {
                           this.loadingProgressWnd.UpdateProgress(progress, tip);
                       }
                   }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// 初始化語言
        /// </summary>
        private void InitLanguage()
        {
            // If the saved view settings fail to load or come back null, defaults are used.
            // UISetting is always made non-null here, because the code below and OnOpenIM read
            // UISetting.Language.
            ViewSetting viewSetting;
            //-------------------------------------------------------------
            if (AppHelper.LoadViewSetting(out viewSetting) && viewSetting != null)
            {
                this.dataModel.viewSetting = viewSetting;
                if (this.dataModel.viewSetting.UISetting == null)
                {
                    this.dataModel.viewSetting.UISetting = AppearanceSetting.CreateNewAppearanceSetting();
                }
            }
            else
            {
                this.dataModel.viewSetting = new ViewSetting();
                this.dataModel.viewSetting.UISetting = AppearanceSetting.CreateNewAppearanceSetting();
            }
            //-------------------------------------------------------------
            MainWindow.CurrentLanguage = this.dataModel.viewSetting.UISetting.Language;           //20200430
            //-------------------------------------------------------------
            string cultureType = "zh-CN";
            // Only Chinese is matched on its own. English, and every other value including
            // Japanese, falls to the default branch and gets the en-US culture and its font.
            switch (this.dataModel.viewSetting.UISetting.Language)                                //20200430
            {
                //-------------------
                default:
                case SystemLanguage.English:
                    cultureType = "en-US";
                    this.FontFamily = new FontFamily("Arial");
                    break;
                case SystemLanguage.Chinese:
                    cultureType = "zh-CN";
                    this.FontFamily = new FontFamily("Microsoft YaHei");
                    break;
                //-------------------
            }
            //-------------------------------------------------------------
            CultureInfo ui = new CultureInfo(cultureType);
            // Sets both the UI culture, used for resource lookup, and the formatting culture, used
            // for numbers and dates. Both apply to the current thread only.
            Thread.CurrentThread.CurrentUICulture = ui;
            Thread.CurrentThread.CurrentCulture = ui;
            // The LCID is cast to 16 bits, which is the parameter type the native call declares.
            MainWindow.SetThreadUILanguage((UInt16)Thread.CurrentThread.CurrentUICulture.LCID);
            //-------------------------------------------------------------
        }

        #region Version Change
        private void EssentialWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The wait window is created here rather than in the constructor, and this window is
            // its Owner.
            this.loadingWaitWnd = new LoadingWaitWindow();
            this.loadingWaitWnd.Owner = this;
            //------------------------------------------------------------------
            AuthManager.authFileSubFolder = AuthDataModel.authFileSubFolder;         //201812003
            AuthManager.LoadAuthFile();
            //------------------------------------------------------------------
            DeviceConfigFile.GetSaveDeviceConfig().JsonStringToObject<ProjectSaveSetting>(out DeviceConfigFile.deviceUnitSave);
            //------------------------------------
            if (DeviceConfigFile.deviceUnitSave == null ||
                DeviceConfigFile.deviceUnitSave.DeviceUnit == null ||
                DeviceConfigFile.deviceUnitSave.DeviceUnit.CANChannelList == null)
            {
                // No usable saved project, for example on first run. The status bar stays hidden,
                // and the new-project dialog opens at once. The null RoutedEventArgs tells
                // OnNewFile this is not a user click.
                this.statusBar.Visibility = Visibility.Hidden;
                this.OnNewFile(this, null);
            }
            else
            {
                // A valid saved project is loaded straight into the channel panel and the status
                // bar, with no dialog.
                this.channelSelectPanel.Setup(DeviceConfigFile.deviceUnitSave.DeviceUnit);
                this.dataModel.UpdateStatusBar(DeviceConfigFile.deviceUnitSave.DeviceUnit);
            }
            //------------------------------------------------------------------
            this.DataContext = this.dataModel;
        }


        /// <summary>
        /// Runs after Closing, which has already saved the project. This saves the view settings,
        /// including any changes from OnSystemSetting.
        /// </summary>
        private void EssentialWindow_Closed(object sender, EventArgs e)
        {
            //-------------------------------------------------------------
            AppHelper.SaveViewSetting(this.dataModel.viewSetting);
            //-------------------------------------------------------------
            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "WT-CAN exited.");
            // Runs last, so the exit entry above is still written before the log is finalized.
            LogWriter.Instance.FinalizeLog();
        }

        /// <summary>
        /// 關閉前儲存設定
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void EssentialWindow_Closing(object sender, CancelEventArgs e)
        {
            // Saves the project automatically on every close. A null RoutedEventArgs makes
            // OnSaveFile stay silent when there is no project to save.
            this.OnSaveFile(null, null);
        }

        /// <summary>
        /// 視窗狀態改變
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void EssentialWindow_StateChanged(object sender, EventArgs e)
        {
            // The resize thumbs are visible only in the Normal state, so the edges cannot be
            // dragged while the window is maximized or minimized.
            this.ShowWindowThumb(this.WindowState == WindowState.Normal);
        }

        /// <summary>
        /// 初始化日誌系統
        /// </summary>
        private void InitializeLogSystem()
        {
            //---------------------------------
            LogWriter.SetSoftwareName("WT-CAN");
            // Log.txt goes in a log subfolder of the application data folder.
            LogWriter.SetPath(AppHelper.GetAppDataFolder() + @"\log\", "Log.txt");
            LogWriter.SetMode(false);
            LogWriter.LogAppendedEvent += new LogAppendedHandler(
                delegate (Log log)
                {
                });
            //---------------------------------
            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "WT-CAN started.");
            //---------------------------------
        }
        #endregion

        #region Ribbon Event
        /// <summary>
        /// 顯示工具列
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnShowToolBar(Object sender, RoutedEventArgs e)
        {
            //-------------------------------------------------------------
            this.btnShowToolBar.Visibility = Visibility.Collapsed;
            this.btnHideToolBar.Visibility = Visibility.Visible;
            // The two ribbon border lines are shown and hidden together with the expanded ribbon.
            this.ribbonBottomLineBottomBorder.Visibility = this.ribbonBottomLineTopBorder.Visibility = Visibility.Visible;
            // Setting IsMinimized to false expands the ribbon. OnHideToolBar sets it back to true.
            this.Ribbon.IsMinimized = false;                  //版號 1.0.2.0
        }

        /// <summary>
        /// 隱藏工具列
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnHideToolBar(Object sender, RoutedEventArgs e)
        {
            //-------------------------------------------------------------
            this.btnShowToolBar.Visibility = Visibility.Visible;
            this.btnHideToolBar.Visibility = Visibility.Collapsed;
            this.ribbonBottomLineBottomBorder.Visibility = this.ribbonBottomLineTopBorder.Visibility = Visibility.Collapsed;
            this.Ribbon.IsMinimized = true;                  //版號 1.0.2.0
        }

        /// <summary>
        /// 關於
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnAbout(Object sender, RoutedEventArgs e)
        {
            // Shows the About panel in a modal dialog. The false argument matches the other
            // dialogs that only display information and change nothing.
            AboutPanel panel = new AboutPanel();
            CustomProgressDialog customDialog = new CustomProgressDialog(this, Resource.IDS_About, false, panel) { Width = 510, Height = 150 };
            customDialog.ShowDialog();
        }

        /// <summary>
        /// 結束
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnExit(Object sender, RoutedEventArgs e)
        {
            // Closing the window raises Closing, which saves the project automatically.
            this.Close();
        }

        /// <summary>
        /// 產生DBC
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnSaveDBC(Object sender, RoutedEventArgs e)
        {
            // Without a loaded device unit this handler does nothing and shows no message.
            if (DeviceConfigFile.deviceUnitSave != null &&
                DeviceConfigFile.deviceUnitSave.DeviceUnit != null)
            {
                // Stays Unknown when the panel provides no validator. Unknown matches none of the
                // branches below, so nothing is written and no error is shown.
                CANChannelValidType cANChannelValid = CANChannelValidType.Unknown;
                if (this.channelSelectPanel.getCANChannelValidEvent != null)
                {
                    cANChannelValid = this.channelSelectPanel.getCANChannelValidEvent();
                }
                //--------------------------------------------------------
                if (cANChannelValid == CANChannelValidType.AllValid)
                {
                    ObservableCollection<FunctionChannel> CANChannelList = DeviceConfigFile.deviceUnitSave.DeviceUnit.CANChannelList;
                    System.Windows.Forms.SaveFileDialog saveFileDlg = new System.Windows.Forms.SaveFileDialog();
                    saveFileDlg.Filter = Resource.IDS_DBCFileFilter;
                    //---------------------------------------------
                    if (saveFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Writes every channel in the list to the chosen file, and passes on the
                        // device unit's AddFixedChannel flag. If the user cancels the save dialog,
                        // nothing is written.
                        bool isSuccessOpen = DBCFileHelper.WriteDBCFile(saveFileDlg.FileName, CANChannelList, DeviceConfigFile.deviceUnitSave.DeviceUnit.AddFixedChannel);
                        if (isSuccessOpen == false)
                        {
                            MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.ID3011_DBCWriteFail);
                            return;
                        }
                    }
                }
                else
                {
                    // NoChannel and HasError each show their own error. Any other result that is
                    // not AllValid is ignored.
                    if (cANChannelValid == CANChannelValidType.NoChannel)
                    {
                        MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.ID3012_NoneCANData);
                        return;
                    }
                    else if (cANChannelValid == CANChannelValidType.HasError)
                    {
                        MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.ID3016_CANSettingError);
                    }
                }
            }
        }

        /// <summary>
        /// 送出設定
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnSendSetting(Object sender, RoutedEventArgs e)      
        {
            // Like OnSaveDBC, this needs a loaded device unit and an AllValid result before
            // anything is sent.
            if (DeviceConfigFile.deviceUnitSave != null &&
                DeviceConfigFile.deviceUnitSave.DeviceUnit != null)
            {
                CANChannelValidType cANChannelValid = CANChannelValidType.Unknown;
                if (this.channelSelectPanel.getCANChannelValidEvent != null)
                {
                    cANChannelValid = this.channelSelectPanel.getCANChannelValidEvent();
                }
                //--------------------------------------------------------
                if (cANChannelValid == CANChannelValidType.AllValid)
                {
                    DeviceUnit deviceUnit = DeviceConfigFile.deviceUnitSave.DeviceUnit;
                    CANSettingSendPanel panel = new CANSettingSendPanel();
                    panel.Setup(deviceUnit);
                    CustomProgressDialog customProgressdialog = new CustomProgressDialog(this, Resource.IDS_CAN_AdapterSetting, false, panel, null) { Width = 500, Height = 170 };
                    // The panel gets its hosting dialog as Owner, which links it to that dialog
                    // window.
                    panel.Owner = customProgressdialog;
                    //----------------------------------------------------
                    panel.WriteComplateEvent += new EventHandler
                    (
                        delegate (object o, EventArgs s)
                        {
                            // A successful write enables the Save DBC button. Nothing in this
                            // window disables it again.
                            this.ButtonSaveDBC.IsEnabled = true;
                        }
                    );
                    //----------------------------------------------------
                    customProgressdialog.ShowDialog();
                }
                else
                {
                    if (cANChannelValid == CANChannelValidType.NoChannel)
                    {
                        MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.ID3012_NoneCANData);
                        return;
                    }
                    else if (cANChannelValid == CANChannelValidType.HasError)
                    {
                        MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.ID3016_CANSettingError);
                    }
                }
            }
        }


        /// <summary>
        /// 新增檔案
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnNewFile(Object sender, RoutedEventArgs e)
        {
            // Used both by the New button and by EssentialWindow_Loaded when there is no saved
            // project. Only the null RoutedEventArgs from Loaded tells the two apart.
            ProjectSettingPanel panel = new ProjectSettingPanel();
            DeviceUnit deviceUnit = null;
            panel.Setup(this.projectSetting);
            // Called from Loaded: before the dialog opens, the status bar shows the first device
            // type in the templates.
            if (e == null)
            {
                if (this.projectSetting != null &&
                    this.projectSetting.DeviceUnitList != null &&
                    this.projectSetting.DeviceUnitList.Count > 0)
                {
                    this.dataModel.UpdateStatusBar(this.projectSetting.DeviceUnitList[0]);
                }
            }
            //--------------------------------------------------------
            CustomProgressDialog customDialog = new CustomProgressDialog(Application.Current.MainWindow, Resource.IDS_NewProjectSetting, true, panel,
            delegate (Object sender0)
            {
                // Copies the panel's inputs into its DeviceUnit and records that unit. ShowDialog
                // returning true below then installs it as the project.
                panel.ConvertFrameToData();
                deviceUnit = panel.DeviceUnit;
                return true;
            }) { Width = 440, Height = 460 };
            //-------------------------------------------
            customDialog.OkClicked += new OkClickedHandler(
                delegate (Object s)
                {
                    // The value returned tells the dialog whether it may close. False keeps the
                    // dialog open so the user can change the channels.
                    bool isClose = true;
                    int validCANCount = 0;
                    WarningCode warningCode = WarningCode.ID2005_IncompletedAllChannel;
                    // Reports which channel limit, if any, the unit breaks, and returns the count
                    // used in the warning text.
                    CANLimitCode Limited = DeviceUnit.CheckCANChannelLimitCount(panel.DeviceUnit, out validCANCount);
                    bool isDelet = DeviceUnit.CheckDeletCANChannel(panel.DeviceUnit, validCANCount, true);
                    // Picking the warning: a Standard limit gives ID2006 if channels would be
                    // deleted, otherwise ID2005. A Transmission limit gives ID2004 if channels
                    // would be deleted, otherwise ID2003. CANLimitCode.None closes the dialog with
                    // no warning.
                    if (Limited == CANLimitCode.Standard)   //限制標準CAN數量 
                    {
                        if (isDelet)
                        {
                            warningCode = WarningCode.ID2006_MoreThanStandardTxCount;
                        }
                        else
                        {
                            warningCode = WarningCode.ID2005_IncompletedAllChannel;
                        }
                    }
                    else if (Limited == CANLimitCode.Transmission) //限是傳輸或包含標準
                    {
                        if (isDelet)
                        {
                            warningCode = WarningCode.ID2004_MoreThanTxCount;
                        }
                        else
                        {
                            warningCode = WarningCode.ID2003_MoreThanRxCount;
                        }
                    }

                    if (Limited != CANLimitCode.None)                                 //有不合規情況
                    {
                        // If the user declines the warning, the dialog stays open. If the user
                        // confirms, the dialog closes and the unit is accepted.
                        if (!MessageDialog.ShowWarning(Application.Current.MainWindow, warningCode, validCANCount)) //限額-新增的數量
                            isClose = false;
                        return isClose;
                    }
                    return isClose;
                });
            if (customDialog.ShowDialog() == true)
            {
                // On first run there is no save container yet, so an empty one is made before the
                // new device unit is stored.
                if (DeviceConfigFile.deviceUnitSave == null)
                {
                    DeviceConfigFile.deviceUnitSave = new ProjectSaveSetting();
                }
                DeviceConfigFile.deviceUnitSave.DeviceUnit = deviceUnit;
                this.channelSelectPanel.Setup(DeviceConfigFile.deviceUnitSave.DeviceUnit);   //200200226 統一後續的初始化 避免重複執行
                this.dataModel.UpdateStatusBar(DeviceConfigFile.deviceUnitSave.DeviceUnit);
                // Loaded hides the status bar when no project exists, so a newly created project
                // shows it again.
                this.statusBar.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// 設定
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnSetting(Object sender, RoutedEventArgs e)
        {

            // Editing needs an existing project. Without one, the handler does nothing and shows
            // no message.
            if (DeviceConfigFile.deviceUnitSave != null &&
                DeviceConfigFile.deviceUnitSave.DeviceUnit != null)
            {
                ProjectSettingPanel panel = new ProjectSettingPanel();
                DeviceUnit deviceUnit = null;
                // The panel is filled from the current device unit, so the dialog starts from the
                // existing settings and not from a blank template.
                panel.Setup(this.projectSetting, DeviceConfigFile.deviceUnitSave.DeviceUnit as DeviceUnit);
                CustomProgressDialog customDialog = new CustomProgressDialog(Application.Current.MainWindow, Resource.IDS_EditProjectSetting, true, panel,
                delegate (Object sender0)
                {
                    panel.ConvertFrameToData();
                    deviceUnit = panel.DeviceUnit;
                    return true;
                }) { Width = 440, Height = 460 };//20200305
                //-------------------------------------------
                customDialog.OkClicked += new OkClickedHandler(
                    delegate (Object s)
                    {
                        bool isClose = true;
                        int validCANCount = 0;
                        WarningCode warningCode = WarningCode.ID2005_IncompletedAllChannel;
                        // The same limit check and choice of warning code as in OnNewFile, with
                        // the same effect on whether the dialog closes.
                        CANLimitCode Limited = DeviceUnit.CheckCANChannelLimitCount(panel.DeviceUnit, out validCANCount);
                        bool isDelet = DeviceUnit.CheckDeletCANChannel(panel.DeviceUnit, validCANCount, true);
                        if (Limited == CANLimitCode.Standard)   //限制標準CAN數量 
                        {
                            if (isDelet)
                            {
                                warningCode = WarningCode.ID2006_MoreThanStandardTxCount;
                            }
                            else
                            {
                                warningCode = WarningCode.ID2005_IncompletedAllChannel;
                            }
                        }
                        else if (Limited == CANLimitCode.Transmission) //限是傳輸或包含標準
                        {
                            if (isDelet)
                            {
                                warningCode = WarningCode.ID2004_MoreThanTxCount;
                            }
                            else
                            {
                                warningCode = WarningCode.ID2003_MoreThanRxCount;
                            }
                        }

                        if (Limited != CANLimitCode.None)                                 //有不合規情況
                        {
                            if (!MessageDialog.ShowWarning(Application.Current.MainWindow, warningCode, validCANCount)) //限額-新增的數量
                                isClose = false;
                            return isClose;
                        }
                        return isClose;
                    });
                if (customDialog.ShowDialog() == true)
                {
                    // Only the device unit is replaced. The other fields of the save container,
                    // such as Version, are kept.
                    DeviceConfigFile.deviceUnitSave.DeviceUnit = deviceUnit;
                    this.channelSelectPanel.Setup(DeviceConfigFile.deviceUnitSave.DeviceUnit);
                    this.dataModel.UpdateStatusBar(DeviceConfigFile.deviceUnitSave.DeviceUnit);
                }

            }
        }

        /// <summary>
        /// 開檔
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnOpenFile(Object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog();
            openFileDlg.Filter = Resource.IDS_ProjectFileFilter;
            //-------------------------------------------------------------
            if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ProjectSaveSetting projectSaveSetting = null;
                // A file that cannot be read is shown as invalid, as bad text is.
                string json = null;
                try
                {
                    json = File.ReadAllText(openFileDlg.FileName);
                }
                catch (Exception)
                {
                }
                // Turns the text into a ProjectSaveSetting. The checks below accept the result
                // only if it has a DeviceUnit and a CANChannelList.
                json.JsonStringToObject<ProjectSaveSetting>(out projectSaveSetting);
                if (projectSaveSetting != null &&
                    projectSaveSetting.DeviceUnit != null &&
                    projectSaveSetting.DeviceUnit.CANChannelList != null)
                {
                    // Only version 0 is accepted. Any other version is rejected before the current
                    // project is touched.
                    if (projectSaveSetting.Version != 0)
                    {
                        MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.ID3013_FileVersionError);
                        return;
                    }
                    //-------------------------------------------------------------
                    DeviceConfigFile.deviceUnitSave = projectSaveSetting;
                    this.channelSelectPanel.Setup(DeviceConfigFile.deviceUnitSave.DeviceUnit);
                    this.dataModel.UpdateStatusBar(DeviceConfigFile.deviceUnitSave.DeviceUnit);
                }
                else
                {
                    MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.ID3003_OpenFileInvalid);
                }
            }
        }

        /// <summary>
        /// 範圍儲存檔案
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnSaveFile(Object sender, RoutedEventArgs e)
        {
            if (DeviceConfigFile.deviceUnitSave != null &&
                DeviceConfigFile.deviceUnitSave.DeviceUnit != null)
            {
                string json;
                // The whole save container is written as JSON, the version field included, not
                // just the device unit.
                DeviceConfigFile.deviceUnitSave.ObjectToJsonString(out json);
                // This overload takes no path, so the location is decided inside DeviceConfigFile,
                // not by the file chosen in OnOpenFile or OnSaveAs.
                if (!DeviceConfigFile.WriteDeviceConfig(json))
                {
                    MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.WriteFileFail);
                }
            }
            else
            {
                // The missing-data error appears only for a user click. EssentialWindow_Closing
                // passes null and closes silently.
                if (e != null)
                {
                    MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.ID3004_SaveDataInvalid);
                }
            }
        }

        /// <summary>
        /// 檔案另存新檔
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnSaveAs(Object sender, RoutedEventArgs e)
        {
            if (DeviceConfigFile.deviceUnitSave != null &&
                DeviceConfigFile.deviceUnitSave.DeviceUnit != null)
            {
                System.Windows.Forms.SaveFileDialog saveFileDlg = new System.Windows.Forms.SaveFileDialog();
                saveFileDlg.Filter = Resource.IDS_ProjectFileFilter;
                if (saveFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string json;
                    DeviceConfigFile.deviceUnitSave.ObjectToJsonString(out json);
                    // Writes to the chosen path. The project stays the same in memory, and the
                    // ordinary save keeps its own target.
                    if (!DeviceConfigFile.WriteDeviceConfig(json, saveFileDlg.FileName))
                    {
                        MessageDialog.ShowError(Application.Current.MainWindow, ErrorCode.WriteFileFail);
                    }
                }
            }
        }


        /// <summary>
        /// 授權檢查管理
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnOpenAuth(Object sender, RoutedEventArgs e)
        {
            //-------------------------------------------------------------
            AuthManagePanel panel = new AuthManagePanel();
            // Setup is called before the dialog opens, so the panel shows the current
            // authorization state.
            panel.Setup();
            CustomProgressDialog customDialog = new CustomProgressDialog(this, Resource.IDS_AuthManage, false, panel) { Width = 620, Height = 300 };
            customDialog.ShowDialog();
        }

        /// <summary>
        /// 查找設定
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnViewCommand(Object sender, RoutedEventArgs e)
        {
            if (DeviceConfigFile.deviceUnitSave != null &&
                DeviceConfigFile.deviceUnitSave.DeviceUnit != null)
            {
                List<CommandParameter> commandItems = null;
                //---------------------------------
                if (this.projectSetting.DeviceUnitList.Exists(item => item.DeviceType == DeviceConfigFile.deviceUnitSave.DeviceUnit.DeviceType))
                {
                    // Find runs only after Exists has found a match, so it returns a template
                    // here.
                    commandItems = this.projectSetting.DeviceUnitList.Find(item => item.DeviceType == DeviceConfigFile.deviceUnitSave.DeviceUnit.DeviceType).CommandItems;
                }
                else
                {
                    commandItems = DeviceConfigFile.deviceUnitSave.DeviceUnit.CommandItems;
                }
                //---------------------------------
                if (commandItems != null)
                {
                    CommandViewPanel panel = new CommandViewPanel();
                    panel.Setup(commandItems);
                    CustomProgressDialog customProgressdialog = new CustomProgressDialog(this, Resource.IDS_FindSettingWTCommand, false, panel, null) { Width = 600, Height = 400 };
                    customProgressdialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 系統設定
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnSystemSetting(Object sender, RoutedEventArgs e)
        {
            SystemSettingPanel panel = new SystemSettingPanel();
            // The panel starts from the current view settings. StoreData copies them back only
            // when the dialog returns true, so cancelling leaves them as they were.
            panel.RestoreData(this.dataModel.viewSetting);
            CustomProgressDialog customDialog = new CustomProgressDialog(this, Resource.IDS_SystemSetting, true, panel) { Width = 500, Height = 160};
            bool? resultSetting = customDialog.ShowDialog();
            if (resultSetting == true)
            {
                panel.StoreData(this.dataModel.viewSetting);
            }
        }

        /// <summary>
        /// IM
        /// </summary>
        /// <param name="sender">傳遞者</param>
        /// <param name="e">事件</param>
        private void OnOpenIM(Object sender, RoutedEventArgs e)
        {
            string path = string.Empty;
            // Chinese and any unlisted language open ManualC.pdf, and English opens ManualE.pdf,
            // all from the application's base folder.
            switch (this.dataModel.viewSetting.UISetting.Language)
            {
                case SystemLanguage.Chinese:
                    path = System.AppDomain.CurrentDomain.BaseDirectory + "ManualC.pdf";
                    break;
                case SystemLanguage.English:
                    path = System.AppDomain.CurrentDomain.BaseDirectory + "ManualE.pdf";
                    break;
                case SystemLanguage.Japanese:
                    break;
                default:
                    path = System.AppDomain.CurrentDomain.BaseDirectory + "ManualC.pdf";
                    break;
            }
            //-------------------------------------------------------------
            bool isSuccessOpen = false;
            try
            {
                // Under the Win32 convention, a return value of 32 or less is an error code. That
                // case, like an exception, leads to the error message below.
                isSuccessOpen = ShellExecute(IntPtr.Zero, "open", path, null, null, 1).ToInt32() > 32;
            }
            catch (Exception ex)
            {
                // The exception is logged, and the user then sees the same error as for a failed
                // open.
                LogWriter.Instance.WriteToLog(ex);
            }
            if (isSuccessOpen == false)
            {
                MessageDialog.ShowError(this, ErrorCode.ID3002_OpenManualInvalid);
            }
        }
        #endregion

        #region Other Event
        private void Ribbon_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled stops the ribbon from showing its context menu.
            e.Handled = true;
        }

        private void win_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(new HwndSourceHook(WindowProc));
        }

        /// <summary>
        /// Handles only WM_GETMINMAXINFO. Every other message is left unhandled, so WPF processes
        /// it as usual.
        /// </summary>
        private static IntPtr WindowProc(
            IntPtr hwnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled)
        {
            switch (msg)
            {
                case 0x0024:/* WM_GETMINMAXINFO */
                    WmGetMinMaxInfo(hwnd, lParam);
                    // Marked handled so that the adjusted MINMAXINFO written in WmGetMinMaxInfo is
                    // not processed further.
                    handled = true;
                    break;
            }

            return (IntPtr)0;
        }

        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {

            // The message's lParam points to a native MINMAXINFO. It is copied into a managed
            // struct, changed, and written back below.
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {

                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // The maximized position is given relative to the monitor, so it is the offset of
                // the work area from the monitor's corner. Example: a taskbar 40 pixels wide on
                // the left gives work-area left 40 and monitor left 0, so x is 40.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                // The maximized size is the work area. Example: a 1920×1080 monitor with a
                // 40-pixel taskbar at the bottom gives 1920×1040, so the maximized window does not
                // cover the taskbar.
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
                // The largest size the user can reach by dragging is the same work-area size.
                mmi.ptMaxTrackSize.x = mmi.ptMaxSize.x;
                mmi.ptMaxTrackSize.y = mmi.ptMaxSize.y;
                // The user cannot drag the window smaller than 800×600 pixels, and this applies
                // only when a monitor was found.
                mmi.ptMinTrackSize.x = 800;
                mmi.ptMinTrackSize.y = 600;
            }

            // The changed values are written back into the message memory, where Windows reads
            // them after the hook returns.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
        #endregion
        #endregion
        #region XAML & C#
        /// <summary>
        /// Returns the XAML element WindowButtonsPlaceholder to the EssentialWindow base class.
        /// </summary>
        protected override System.Windows.Controls.Decorator GetWindowButtonsPlaceholder()
        {
            return WindowButtonsPlaceholder;
        }

        private void Header_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Dragging the header while maximized first restores the window to Normal and puts its
            // top at 0, so it can then be moved. The mouseDoubleClick flag skips this right after
            // a double-click has just maximized the window.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && this.WindowState == WindowState.Maximized && !this.mouseDoubleClick)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                this.Top = 0;
            }

            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // DragMove is called only while the left button is down, which DragMove requires.
                this.DragMove();
            }
        }

        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click on the header switches between Maximized and Normal. The flag set
            // here stops the mouse move that follows from restoring the window at once.
            if (e.ClickCount == 2)
            {
                if (this.WindowState == WindowState.Normal)
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                }
                else if (this.WindowState == WindowState.Maximized)
                {
                    this.WindowState = System.Windows.WindowState.Normal;
                }
                this.mouseDoubleClick = true;
            }
            else
            {
                this.mouseDoubleClick = false;
            }
        }

        /// <summary>
        /// Records the mouse position in screen coordinates, plus the window's position and size.
        /// Every DragDelta then computes the new bounds from these starting values.
        /// </summary>
        private void Thumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Get start positions
            this._mouseStartPosition = this.PointToScreen(Mouse.GetPosition(this));
            this._windowStartPosition = new System.Windows.Point(this.Left, this.Top);
            this._windowStartSize = new System.Windows.Size(this.ActualWidth, this.ActualHeight);
        }

        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Get current mouse position
            System.Windows.Point mousePosition = this.PointToScreen(Mouse.GetPosition(this));

            // Manhattan mouse position
            double pointX = mousePosition.X - this._mouseStartPosition.X;
            // pointX and pointY are the total movement since the drag started, not the change
            // since the last event.
            double pointY = mousePosition.Y - this._mouseStartPosition.Y;

            #region Position
            // Horizontal position
            if (sender == this.thumbLeftTop || sender == this.thumbLeft || sender == this.thumbLeftBottom)
            {
                // Left-edge thumbs: moving right makes the window narrower. The move is clamped at
                // MinWidth, and Left shifts by the same amount so the right edge stays put.
                // Example: start width 1000, MinWidth 800, mouse +300 gives 700, so pointX is
                // clamped to 200, the width becomes 800 and Left moves 200.
                if (this._windowStartSize.Width - pointX < this.MinWidth)
                {
                    pointX = this._windowStartSize.Width - this.MinWidth;
                }
                this.SetWindowWidth(this._windowStartSize.Width - pointX);
                this.Left = this._windowStartPosition.X + pointX;
            }
            else if (sender == this.thumbRightTop || sender == this.thumbRight || sender == this.thumbRightBottom)
            {
                // Right-edge thumbs change only the width. The move is clamped so the width never
                // drops below MinWidth, and Left stays the same.
                if (this._windowStartSize.Width + pointX < this.MinWidth)
                {
                    pointX = this.MinWidth - this._windowStartSize.Width;
                }
                this.SetWindowWidth(this._windowStartSize.Width + pointX);
            }

            // Vertical position
            if (sender == this.thumbLeftTop || sender == this.thumbTop || sender == this.thumbRightTop)
            {
                // Top-edge thumbs work like the left edge: the height shrinks as the mouse moves
                // down, it is clamped at MinHeight, and Top moves by the clamped amount so the
                // bottom edge stays put.
                if (this._windowStartSize.Height - pointY < this.MinHeight)
                {
                    pointY = this._windowStartSize.Height - this.MinHeight;
                }
                this.SetWindowHeight(this._windowStartSize.Height - pointY);
                this.Top = this._windowStartPosition.Y + pointY;
            }
            else if (sender == this.thumbLeftBottom || sender == this.thumbBottom || sender == this.thumbRightBottom)
            {
                // Bottom-edge thumbs change only the height, which is clamped at MinHeight.
                if (this._windowStartSize.Height + pointY < this.MinHeight)
                {
                    pointY = this.MinHeight - this._windowStartSize.Height;
                }
                this.SetWindowHeight(this._windowStartSize.Height + pointY);
            }
            #endregion
        }

        /// <summary>
        /// A second floor, twice ThumbThickness, applied after the MinWidth clamp in
        /// Thumb_DragDelta.
        /// </summary>
        private void SetWindowWidth(double width)
        {
            if (width < (2 * this.ThumbThickness))
            {
                width = 2 * this.ThumbThickness;
            }
            this.Width = width;
        }

        /// <summary>
        /// The same floor as SetWindowWidth, applied to the height.
        /// </summary>
        private void SetWindowHeight(double height)
        {
            if (height < (2 * this.ThumbThickness))
            {
                height = 2 * this.ThumbThickness;
            }
            this.Height = height;
        }

        /// <summary>
        /// All eight thumbs share one visibility value. Hidden, not Collapsed, is used, so each
        /// thumb keeps its place in the layout.
        /// </summary>
        private void ShowWindowThumb(bool visible)
        {
            // The first two thumbs are set directly, and the other six copy thumbLeftBottom's
            // value on the lines below.
            this.thumbLeftBottom.Visibility = this.thumbLeft.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            this.thumbBottom.Visibility = this.thumbLeftBottom.Visibility;
            this.thumbRightBottom.Visibility = this.thumbLeftBottom.Visibility;
            this.thumbRight.Visibility = this.thumbLeftBottom.Visibility;
            this.thumbRightTop.Visibility = this.thumbLeftBottom.Visibility;
            this.thumbTop.Visibility = this.thumbLeftBottom.Visibility;
            this.thumbLeftTop.Visibility = this.thumbLeftBottom.Visibility;
        }
        #endregion
    }
}
