/*
 * Shows the adapters found by a search in a grid and lets the user change the network settings of
 * the selected one. Selecting a row raises a change for SetCommEnable. The settings button copies
 * the row into a CANAdapterCommSetting, edits it in a CANAdapterCommSettingPanel inside a dialog
 * and, on OK, sends the change on a BackgroundWorker through SetCommAddress. On success the
 * matching row in AdapterItems is replaced with the new values. Owner is the parent for the
 * dialogs and messages, and it is checked for an IBusyIndicator.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using CustomWindow;
using MelviRix.Device.CAN;
using MelviRix.Message;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// CANAdapterSearchResult.xaml 的互動邏輯
    /// </summary>
    public partial class CANAdapterSearchResult : UserControl, INotifyPropertyChanged
    {
    #region - Property Region

        public ObservableCollection<CANAdapterCommSettingItem> AdapterItems { get; set; }

        public bool SetCommEnable
        {
            get
            {
                bool enable = false;

              // True only when a row is selected and that row is a CANAdapterCommSettingItem.
              if(this.dgSearchResult.SelectedIndex != -1 && this.dgSearchResult.SelectedItem is CANAdapterCommSettingItem)
                {
                    enable = true;
                }

                return enable;
            }
        }

        public Window Owner { get; set; }
    #endregion

    #region - Constructor Region
        public CANAdapterSearchResult(List<CANAdapterCommSettingItem> adapters)
        {
            this.InitializeComponent();

            // The grid shows this ObservableCollection, so replacing a row after a successful
            // change appears without rebinding.
            this.AdapterItems = new ObservableCollection<CANAdapterCommSettingItem>(adapters);
            this.dgSearchResult.ItemsSource = this.AdapterItems;
            this.DataContext = this;
        }
    #endregion

    #region - Method Region

        /// <summary>
        /// Returns null when no row is selected. The copy takes IP, Alias, GateWay, MacAddress and
        /// SubnetMask; BaudeRate is left at the new object's default.
        /// </summary>
        public CANAdapterCommSetting GetSelectedItem()
        {
            CANAdapterCommSetting setting = null;

            if(this.dgSearchResult.SelectedItem != null)
            {
                var info = this.dgSearchResult.SelectedItem as CANAdapterCommSettingItem;
                setting = new CANAdapterCommSetting();
                setting.IP = info.IP;
                setting.Alias = info.Alias;
                setting.GateWay = info.GateWay;
                setting.MacAddress = info.MacAddress;
                setting.SubnetMask = info.SubnetMask;
            }

            return setting;
        }

        private void btnCommSetting_Click(object sender, RoutedEventArgs e)
        {
            var commSetting = this.GetSelectedItem();

            if(commSetting != null)
            {
                CANAdapterCommSettingPanel panel = new CANAdapterCommSettingPanel();
                panel.RestoreData(commSetting);
                CustomProgressDialog dlg = new CustomProgressDialog(this.Owner, Resource.IDS_CAN_AdapterCommSetting, true, panel){ Width = 560.0, Height = 230.0 };
                var result = dlg.ShowDialog();

                if(result.HasValue && result.Value == true)
                {
                // The old IP is kept before the edit so the adapter can be addressed at its
                // current IP and the grid row can be found afterwards.
                string oldAddr = commSetting.IP;
                    var newSetting = new CANAdapterCommSetting();
                    panel.StoreData(newSetting);

                    IBusyIndicator busyIndicator = this.Owner as IBusyIndicator;
                    BackgroundWorker work = new BackgroundWorker();
                    work.WorkerReportsProgress = false;

                    work.DoWork +=  (object s, DoWorkEventArgs args) =>
                        {
                            // Runs off the UI thread; the bool reaches the completed handler
                            // through args.Result.
                            bool success = SetCommAddress(oldAddr, commSetting, newSetting);
                            args.Result = success;
                        };

                    work.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object s, RunWorkerCompletedEventArgs args)
                        {
                            if(busyIndicator != null)
                                busyIndicator.HideBusyIndicator();

                            // SetCommAddress returns false only when it caught an exception; the
                            // grid is then left unchanged.
                            if(!((bool)args.Result))
                            {
                                MessageDialog.ShowError(this.Owner, ErrorCode.SetAdapterCommFail);
                                return;
                            }

                        // The row is matched on the old IP plus the other four fields of the
                        // setting taken from the grid; if no row matches, the grid is not updated
                        // but the success message still shows.
                        int index = this.AdapterItems.ToList().FindIndex((CANAdapterCommSettingItem item) => { return (item.IP == oldAddr) && (item.Alias == commSetting.Alias) && (item.GateWay == commSetting.GateWay) && (item.MacAddress == commSetting.MacAddress) && (item.SubnetMask == commSetting.SubnetMask); });
                            if(index != -1)
                            {
                                this.AdapterItems.RemoveAt(index);
                                this.AdapterItems.Insert(index, new CANAdapterCommSettingItem(newSetting));
                                this.OnPropertyChanged("AdapterItems");
                            }

                            MessageDialog.ShowMessage(this.Owner, MessageCode.MS_ConfigChanged);
                        });

                    work.RunWorkerAsync();

                    // The indicator is shown after the worker starts; the completed handler hides
                    // it.
                    if(busyIndicator != null)
                        busyIndicator.ShowBusyIndicator();
                }
            }
        }

        private bool SetCommAddress(string oldAddr, CANAdapterCommSetting commSetting, CANAdapterCommSetting newSetting)
        {
            bool result = true;

            try
            {
                // An old IP of exactly "N/A" is always sent to the adapter; otherwise
                // NeedSendToAdapter decides, and when it says no the call only waits one second
                // and reports success.
                if(oldAddr == "N/A" || commSetting.NeedSendToAdapter(newSetting))
                {
                    CANAdapterConfigurator configurator = new CANAdapterConfigurator();
                    configurator.SetCommAddress(oldAddr, newSetting.IP, newSetting.SubnetMask, newSetting.GateWay);
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                }
                commSetting = newSetting;
            }
            catch
            {
                result = false;
            }

            return result;
        }
    #endregion

    #region - Event Handler Region
        private void OnSearchResultSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Raising SetCommEnable makes bindings re-read it, because its getter depends on the
            // grid selection.
            this.OnPropertyChanged("SetCommEnable");
        }
    #endregion

    #region - Event Region -

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
