/*
 * Lets the user pick a CAN adapter and load the current device settings onto it. Setup must run
 * first: it creates CANAdapter, carries over the device unit's baud rate and binds the panel to
 * itself. A search either fills CANAdapter.CommSetting from the chosen adapter or clears its IP,
 * and the IP drives WriteDataEnable. Writing runs WriteData on a BackgroundWorker, which builds
 * the settings file with CANSettingFileWriter and then connects, checks the licence and uploads
 * files through CANAdapterConfigurator while reporting progress to the owner's busy indicator. On
 * success WriteComplateEvent is raised and the owner window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;
using MelviRix.Device.CAN;
using MelviRix.Log;
using MelviRix.SerialNo;
using MelviRix.Message;
using System.IO;
using CustomWindow;


namespace  MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// CANSettingSendPanel.xaml 的互動邏輯
    /// </summary>
    public partial class CANSettingSendPanel : UserControl, INotifyPropertyChanged
    {
        #region - Declaration Region -

        const string canAdapterBatFileName = "autoexec.bat";
        const string canAdapterExeFileName = "MBT00.EXE";

        /// <summary>
        /// Set by Setup and read by WriteData to produce the settings file.
        /// </summary>
        public DeviceUnit deviceUnit;

        #endregion - Declaration Region -

        #region - Property Region -

        public Window Owner { get; set; }
        public CANAdapterSetting CANAdapter { get; set; }

        /// <summary>
        /// Returns only the IP of the current comm setting; a cancelled search sets it to an empty
        /// string.
        /// </summary>
        public string IPAndALias
        {
            get { return CANAdapter.CommSetting.IP; }
        }

        public bool WriteDataEnable
        {
            get
            {
                bool enable = false;

                // A null or empty IP, such as after a cancelled search, disables writing.
                if(IPAndALias != null && IPAndALias != "")
                    enable = true;

                return enable;
            }
        }
        #endregion - Property Region -

        #region - Event Region -

        public event PropertyChangedEventHandler PropertyChanged;
        public EventHandler WriteComplateEvent;

        #endregion - Event Region -

        public CANSettingSendPanel()
        {
            InitializeComponent();
        }

        public void Setup(DeviceUnit deviceUnit)
        {
            // A fresh CANAdapterSetting is made on each call, so any adapter chosen earlier is
            // dropped; its CommSetting must already exist, because BaudeRate is set on it
            // directly.
            CANAdapter = new CANAdapterSetting();
            CANAdapter.CommSetting.BaudeRate = deviceUnit.BaudeRate;
            this.deviceUnit = deviceUnit;
            this.DataContext = this;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            List<CANAdapterCommSettingItem> adapters;

            // Search always returns true, so the result dialog opens even when no adapter was
            // found.
            if(Search(out adapters))
            {
                CANAdapterSearchResult panel = new CANAdapterSearchResult(adapters);
                CustomProgressDialog dlg = new CustomProgressDialog(Owner, Resource.IDS_CAN_AdapterSearch, true, panel){ Width = 600.0, Height = 230.0 };
                // The result panel gets the dialog as its owner, so its nested dialog, busy
                // indicator and messages attach to that dialog.
                panel.Owner = dlg;

                var result = dlg.ShowDialog();

                if(result.HasValue && result.Value == true)
                {
                    var setting = panel.GetSelectedItem();

                    if(setting != null)
                    {
                    // GetSelectedItem does not copy a baud rate, so the device unit's rate is
                    // moved onto the new setting before it replaces the old one.
                    setting.BaudeRate = CANAdapter.CommSetting.BaudeRate;
                        CANAdapter.CommSetting = setting;
                    }
                    else
                    {
                        // OK with no row selected clears the IP, which disables writing.
                        CANAdapter.CommSetting.IP = "";
                    }
                }
                else
                {
                    CANAdapter.CommSetting.IP = "";
                }

                // Neither property raises its own change because both are computed from
                // CANAdapter, so both notifications are raised here.
                OnPropertyChanged("IPAndALias");
                OnPropertyChanged("WriteDataEnable");
            }
        }

        private void btnWriteData_Click(object sender, RoutedEventArgs e)
        {
            string title = Resource.IDS_UploadData;

            BackgroundWorker work = new BackgroundWorker();
            work.WorkerReportsProgress = true;
            IBusyIndicator busyIndicator = this.Owner as IBusyIndicator;

            work.DoWork += delegate(object s, DoWorkEventArgs args)
            {
                args.Result = WriteData((percent) =>
                {
                    // Progress goes through ReportProgress so the indicator is updated from
                    // ProgressChanged; WriteData calls this with 0, 10, 35, 60 and 100.
                    if(work.IsBusy) work.ReportProgress(percent);
                });
            };

            work.ProgressChanged += new ProgressChangedEventHandler((object sender01, ProgressChangedEventArgs e01) =>
            {
                if(busyIndicator != null)
                    busyIndicator.UpdateProgressIndicator(e01.ProgressPercentage, string.Empty);
            });

            work.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs args) =>
            {
                if(busyIndicator != null)
                    busyIndicator.HideProgressIndicator();

                // WriteData catches exceptions itself and returns an ErrorCode, which arrives here
                // in args.Result.
                ErrorCode result = (ErrorCode)args.Result;

                if(result == ErrorCode.None)
                {
                    // On success, the event, the closing of the owner and the success message run
                    // in a second worker's completion, about 50 ms after this handler has
                    // returned.
                    BackgroundWorker proc = new BackgroundWorker();
                    proc.DoWork += new DoWorkEventHandler((object s1, DoWorkEventArgs args1) =>
                        {
                            Thread.Sleep(50);
                        });

                    proc.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object s1, RunWorkerCompletedEventArgs args1) =>
                    {
                        if(WriteComplateEvent != null)
                            WriteComplateEvent(this.Owner, null);
                        this.Owner.Close();
                        // The owner has just been closed, so the message is parented to the
                        // application's main window.
                        MessageDialog.ShowMessage(Application.Current.MainWindow, MessageCode.MS_Success);
                    });

                    proc.RunWorkerAsync();
                }
                else
                {
                    MessageDialog.ShowError(Owner, result);
                }
            });

            // The indicator is shown after the worker starts; the completed handler hides it.
            work.RunWorkerAsync();

            if(busyIndicator != null)
                busyIndicator.ShowProgressIndicator(title);
        }

        private bool Search(out List<CANAdapterCommSettingItem> adapters)
        {
            bool result = true;
            // adapters starts empty and stays empty when SearchAdapter gives a null list.
            adapters = new List<CANAdapterCommSettingItem>();

            var config = new MelviRix.Device.CAN.CANAdapterConfigurator();
            List<CANAdapterCommSetting> settings;
            config.SearchAdapter(out settings);

            if(settings != null)
            {
                for(int i = 0; i < settings.Count; i++)
                    adapters.Add(new CANAdapterCommSettingItem(settings[i]));
            }

        return result;
        }

        /// <summary>
        /// Steps run in order: write the local settings file, connect, check the licence, erase the
        /// flash, then upload the settings file with the serial, autoexec.bat and the executable.
        /// Each upload runs only if every earlier step succeeded. A settings file that cannot be
        /// written gives WriteFileFail. Any exception becomes SendFileFail and is logged.
        /// </summary>
        private ErrorCode WriteData(Action<int> progressFunc)
        {
            ErrorCode result = ErrorCode.None;
            CANAdapterConfigurator configurator = null;
        try
            {
            //將設定檔由DeviceUnit產生
                CANSettingFileWriter writer = new CANSettingFileWriter();
                if(writer.Write(deviceUnit, AppHelper.GetCANSettingFilePath()))
                {
                    // Progress steps are 0, 10, 35, 60 and 100; when the licence check fails, only
                    // 0 and 10 are reported.
                    progressFunc(0);//開始傳送
                    CANErrorCode adapterResult = CANErrorCode.Success;
                    configurator = new CANAdapterConfigurator();
                    configurator.Connect(CANAdapter.CommSetting.IP);

                    string serialNumber = "";
                    // The serial read waits 200 ms after connecting and is retried once after a
                    // further 500 ms.
                    Thread.Sleep(200);
                    bool success = configurator.ReadHardwareSerialNo(out serialNumber);
                    if(!success)
                    {
                        Thread.Sleep(500);
                        success = configurator.ReadHardwareSerialNo(out serialNumber);
                    }
                    if(success)
                    {
                        // The licence check looks up the hardware serial, so a failed read and an
                        // unlicensed serial both end as NoAuth.
                        success = AuthManager.HasAuth(serialNumber);
                    }

                    if(!success)
                    {
                        adapterResult = CANErrorCode.NoAuth;
                    }


                    // With NoAuth nothing is erased or uploaded, but the 1 s wait and the path
                    // setup still run before disconnecting.
                    if(adapterResult == CANErrorCode.Success)
                    {
                        configurator.EraseDisk();
                    }
                    progressFunc(10);//設定檔寫好，刪除原Flash檔後等1秒
                    Thread.Sleep(1000);

                //寫autoexec.bat檔案
                    string appPath = GetAppPath();
                    string autoExecFilePath = Path.Combine(appPath, canAdapterBatFileName);

                    string canExecFilePath;
                    // Device types that come after WT3000E in the enum take the executable from a
                    // subfolder named after the type, as in <appdir>\<DeviceType>\MBT00.EXE. Other
                    // types use <appdir>\MBT00.EXE. The type is read from
                    // DeviceConfigFile.deviceUnitSave, not from the deviceUnit field.
                    if((int)DeviceConfigFile.deviceUnitSave.DeviceUnit.DeviceType > (int)DeviceTypes.WT3000E)
                    {
                        canExecFilePath = Path.Combine(appPath, DeviceConfigFile.deviceUnitSave.DeviceUnit.DeviceType.ToString(), canAdapterExeFileName);
                    }
                    else
                    {
                        canExecFilePath = Path.Combine(appPath, canAdapterExeFileName);
                    }


                    //加上授權碼
                    if(adapterResult == CANErrorCode.Success)
                    {
                        // The serial is added to a temporary copy, so the local settings file
                        // stays as it was written.
                        string canSettingFilePath = AppHelper.GetCANSettingFilePath();
                        string tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(canSettingFilePath));
                        List<string> lines = File.ReadAllLines(canSettingFilePath).ToList();
                        // Index 3 places the serial after the file mark, version and baud-rate
                        // lines and before the IP line.
                        lines.Insert(3, serialNumber);
                        // An existing temporary file of the same name is removed first.
                        if(File.Exists(tempFilePath))
                            File.Delete(tempFilePath);
                        File.WriteAllLines(tempFilePath, lines);

                        adapterResult = configurator.WriteFile(tempFilePath);
                        // The temporary copy is deleted after the upload, whatever WriteFile
                        // returned.
                        File.Delete(tempFilePath);
                    }

                    // A successful settings upload is followed by a 1 s pause before autoexec.bat
                    // is sent.
                    if(adapterResult == CANErrorCode.Success)
                    {
                    //先上傳設定檔
                        progressFunc(35);//傳完設定檔等1秒
                        Thread.Sleep(1000);
                    }

                    if(adapterResult == CANErrorCode.Success)
                    {
                        // autoexec.bat is taken from the application folder, and its result
                        // decides whether the executable is sent.
                        adapterResult = configurator.WriteFile(autoExecFilePath);
                        progressFunc(60);//傳完autoexec.bat 等1秒
                        Thread.Sleep(1000);
                    }

                    if(adapterResult == CANErrorCode.Success)
                    {
                        adapterResult = configurator.WriteFile(canExecFilePath);
                        progressFunc(100);//傳送MBT00.EXE 開啟程式
                    }

                    // An EraseFailed result from any of the three uploads leads to one more
                    // attempt: erase again, then resend the settings file, autoexec.bat and the
                    // executable with 1 s pauses, taking the settings file straight from its local
                    // path.
                    if(adapterResult == CANErrorCode.EraseFailed)
                    {
                        Thread.Sleep(1000);
                        configurator.EraseDisk();
                        Thread.Sleep(1000);
                        adapterResult = configurator.WriteFile(AppHelper.GetCANSettingFilePath());
                        if(adapterResult == CANErrorCode.Success)
                        {
                            Thread.Sleep(1000);
                        }
                        if(adapterResult == CANErrorCode.Success)
                        {
                            adapterResult = configurator.WriteFile(autoExecFilePath);
                            Thread.Sleep(1000);
                        }
                        if(adapterResult == CANErrorCode.Success)
                        {
                            adapterResult = configurator.WriteFile(canExecFilePath);
                        }
                    }

                    // Reached on every path that throws no exception, whatever adapterResult
                    // holds.
                    configurator.Disconnect();
                    result = ConvertErrorCode(adapterResult);
                }
                else
                {
                    result = ErrorCode.WriteFileFail;
                }

            }
            catch(Exception ex)
            {
                // A session already opened is closed again.
                if(configurator != null)
                    configurator.Disconnect();
                result = ErrorCode.SendFileFail;
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("Error happened in WriteData(). Detail:{0}", ex.Message));
            }

            return result;
        }

        private string GetAppPath()
        {
            // The directory of the running executable, used as the base path for autoexec.bat and
            // MBT00.EXE.
            return System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
        }

        private ErrorCode ConvertErrorCode(CANErrorCode error)
        {
            ErrorCode result = ErrorCode.None;

            // Codes not listed here, Success among them, map to None.
            switch(error)
            {
                case CANErrorCode.CreateFileFailed:
                    result = ErrorCode.SendFileFail;
                    break;

                case CANErrorCode.EraseFailed:
                    result = ErrorCode.SendFileFail;
                    break;

                case CANErrorCode.CloseFileFailed:
                    result = ErrorCode.SendFileFail;
                    break;

                case CANErrorCode.WriteFileFailed:
                    result = ErrorCode.WriteFileFail;
                    break;

                case CANErrorCode.OpenSessionFailed:
                    result = ErrorCode.ConnectAdapterFail;
                    break;

                case CANErrorCode.InitializeFailed:
                    result = ErrorCode.WriteFileFail;
                    break;

                case CANErrorCode.NoAuth:
                    result = ErrorCode.NoAuth;
                    break;
            }

            return result;
        }

        public void OnPropertyChanged(string name)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
