/*
 * Shows a device unit's CAN channel list through a CANChannelSelectPanelDataModel and reports on
 * that list to its host. Setup must run before anything else here. It builds a fresh model from
 * the unit, makes every change of the model's channel list raise stateBarChangeEvent, and raises
 * it once right away. The host reads the list's state through getCANChannelValidEvent, which the
 * constructor binds to GetCANChannelValid. The button handlers pass on to the model and do nothing
 * before Setup.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelviRix.CANDevice;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// CANChannelSelectPanel.xaml 的互動邏輯
    /// </summary>
    public partial class CANChannelSelectPanel : UserControl
    {
        private CANChannelSelectPanelDataModel dataModel;

        public GetCANChannelValidHandler getCANChannelValidEvent;
        public StateBarChangeEvent stateBarChangeEvent;

        public CANChannelSelectPanel()
        {
            InitializeComponent();
            getCANChannelValidEvent = GetCANChannelValid;
        }

        public void Setup(DeviceUnit deviceUnit)
        {
            dataModel = new CANChannelSelectPanelDataModel();
            dataModel.Setup(deviceUnit);
            // Edit settings keeps the same list, so the handler is taken off before it is added.
            dataModel.CANChannelListView.CollectionChanged -= OnCANChannelListChanged;
            dataModel.CANChannelListView.CollectionChanged += OnCANChannelListChanged;
            this.DataContext = dataModel;
            OnStateBarChange();
        }

        /// <summary>
        /// NoChannel when only the fixed channels are listed, HasError when the list holds more
        /// channels than the limit allows.
        /// </summary>
        private CANChannelValidType GetCANChannelValid()
        {
            // Stays Unknown only while Setup has not run and there is no model.
            CANChannelValidType result = CANChannelValidType.Unknown;
            if (dataModel != null)
            {
                DeviceUnit deviceUnit = dataModel.deviceUnit;
                int countLimit;
                DeviceUnit.CheckCANChannelLimitCount(deviceUnit, out countLimit);
                // Any with no match is also false for an empty list. So an empty list and a list
                // of only Fixed channels both give NoChannel, and this test comes before the limit
                // check. Such a list is never reported as HasError.
                if (!deviceUnit.CANChannelList.Any(item => item.ChannelType != ChannelTypes.Fixed))
                {
                    result = CANChannelValidType.NoChannel;
                }
                else if (DeviceUnit.CheckDeletCANChannel(deviceUnit, countLimit))
                {
                    result = CANChannelValidType.HasError;
                }
                else
                {
                    result = CANChannelValidType.AllValid;
                }
            }
            return result;
        }

        private void OnCANChannelListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnStateBarChange();
        }

        private void OnStateBarChange()
        {
            if (stateBarChangeEvent != null)
            {
                // Passes the unit itself, so the handler can read the current list and settings at
                // the moment of the change.
                stateBarChangeEvent(this, dataModel.deviceUnit);
            }
        }

        private void OnGroupClick(object sender, RoutedEventArgs e)
        {
            // No project yet (New was cancelled): there is nothing to update.
            if (dataModel != null)
            {
                dataModel.UpdateFunctionViewChannel();
            }
        }

        private void OnAddAllClick(object sender, RoutedEventArgs e)
        {
            if (dataModel != null)
            {
                dataModel.AddAllFunctionToCANChannel();
                // The view channels are refreshed after the add, as OnGroupClick refreshes them
                // after a group change.
                dataModel.UpdateFunctionViewChannel();
            }
        }
    }
}
