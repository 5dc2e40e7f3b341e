using System;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// 繁忙和进度显示 (MainWindow, CustomProgressDialog)
    /// </summary>
    public interface IBusyIndicator
    {
        void ShowBusyIndicator();
        void HideBusyIndicator();
        void ShowProgressIndicator(string tip);
        void HideProgressIndicator();
        void UpdateProgressIndicator(int progress, string tip = "");
    }

    /// <summary>
    /// OKButtonクリック时的处理; false keeps the dialog open.
    /// </summary>
    public delegate bool OkClickedHandler(Object sender);
}
