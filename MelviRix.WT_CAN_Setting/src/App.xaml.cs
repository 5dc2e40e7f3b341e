using MelviRix.Log;
using MelviRix.Message;
using System;
using System.Windows;

namespace MelviRix.WT_CAN_Setting
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered before base startup so that unhandled exceptions from any thread,
            // including those during window creation, are logged and shown to the user.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            base.OnStartup(e);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            string secondInfo = "非WPF窗体线程异常: " + ex.Message + Environment.NewLine + ex.StackTrace;
            LogWriter.Instance.WriteToLog(EventLogEntryType.Error, secondInfo);
            // The process ends after this handler, so the queued entry is written now.
            LogWriter.Instance.FinalizeLog();
            // The dialog is shown on the UI thread, whichever thread threw.
            App.Current.Dispatcher.Invoke(() => MessageDialog.ShowError(App.Current.MainWindow, ErrorCode.UnhandleException));
        }
    }
}
