/*
 * Binds an adapter's network settings to the panel for editing and copies the edits back out.
 * RestoreData builds a data model around the object returned by CANAdapterCommSetting.Clone and
 * makes that model the DataContext, so edits go through the model's setters to that object.
 * StoreData then writes the model's values onto whichever setting the caller passes in. Each bound
 * property setter raises PropertyChanged so the controls refresh.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using MelviRix.Device.CAN;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// CANAdapterCommSettingPanel.xaml 的互動邏輯
    /// </summary>
    public partial class CANAdapterCommSettingPanel : UserControl
    {
        /// <summary>
        /// Created only in RestoreData, so StoreData must be called after it; before that this
        /// field is null.
        /// </summary>
        CANAdapterCommSettingDataModel dataModel;

        public CANAdapterCommSettingPanel()
        {
            InitializeComponent();
        }

        public void StoreData(CANAdapterCommSetting setting)
        {
            this.dataModel.StoreData(setting);
        }

        public void RestoreData(CANAdapterCommSetting setting)
        {
            // Each call replaces the model, so edits made before a second RestoreData are not
            // kept.
            dataModel = new CANAdapterCommSettingDataModel();
            dataModel.RestoreData(setting);
            this.DataContext = this.dataModel;
        }
    }

    class CANAdapterCommSettingDataModel : INotifyPropertyChanged
    {
        CANAdapterCommSetting commSetting;

        public string IPAddress
        {
            get { return this.commSetting.IP; }
            set
            {
                this.commSetting.IP = value;
                this.OnPropertyChanged("IPAddress");
            }
        }
        public string Alias
        {
            get { return this.commSetting.Alias; }
            set
            {
                this.commSetting.Alias = value;
                this.OnPropertyChanged("Alias");
            }
        }

        public string SubnetMask
        {
            get { return this.commSetting.SubnetMask; }
            set
            {
                this.commSetting.SubnetMask = value;
                this.OnPropertyChanged("SubnetMask");
            }
        }

        public string GateWay
        {
            get { return this.commSetting.GateWay; }
            set
            {
                this.commSetting.GateWay = value;
                this.OnPropertyChanged("GateWay");
            }
        }

        public string MacAddress
        {
            get { return this.commSetting.MacAddress; }
            set
            {
                this.commSetting.MacAddress = value;
                this.OnPropertyChanged("MacAddress");
            }
        }

        public CANAdapterCommSettingDataModel()
        {
        }

        public void RestoreData(CANAdapterCommSetting setting)
        {
            this.commSetting = CANAdapterCommSetting.Clone(setting);
        }

        public void StoreData(CANAdapterCommSetting setting)
        {
            setting.IP = commSetting.IP;
            setting.Alias = commSetting.Alias;
            setting.SubnetMask = commSetting.SubnetMask;
            setting.GateWay = commSetting.GateWay;
            // BaudeRate has no bound property, so it passes through unchanged from the restored
            // setting.
            setting.BaudeRate = commSetting.BaudeRate;
            setting.MacAddress = commSetting.MacAddress;
        }

        public void UpdateData(CANAdapterCommSettingItem item)
        {
            // An item whose IP contains "N/A" anywhere is ignored entirely; otherwise all five
            // setters run, and each raises PropertyChanged.
            if(!item.IP.Contains("N/A"))
            {
                this.IPAddress = item.IP;
                this.Alias = item.Alias;
                this.SubnetMask = item.SubnetMask;
                this.GateWay = item.GateWay;
                this.MacAddress = item.MacAddress;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }
}
