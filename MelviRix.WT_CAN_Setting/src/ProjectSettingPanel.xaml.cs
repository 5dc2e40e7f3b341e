/*
 * Form for a device unit's project settings. Setup fills the combo boxes and fields from the first
 * template, or from the unit being edited. ConvertFrameToData reads the fields back into a new
 * DeviceUnit built from the chosen template and stores it in DeviceUnit. A text field that does
 * not parse falls back to the template's value. When editing, the new unit takes the old unit's
 * button selection, flags and channel list; for a new project every visible button starts
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using MelviRix.Device.CAN;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// ProjectSettingPanel.xaml の相互作用ロジック (new project and project setting)
    /// </summary>
    public partial class ProjectSettingPanel : UserControl
    {
        /// <summary>
        /// Motor1Num/Motor2Num の選択肢: index = number − 1
        /// </summary>
        public static readonly string[] motorItems = { Resource.IDS_SingleMotor, Resource.IDS_DoubleMotor };

        /// <summary>
        /// The unit being edited; null for a new project.
        /// </summary>
        private DeviceUnit editDeviceUnit;

        public DeviceUnit DeviceUnit { get; private set; }

        public ProjectSettingPanel()
        {
            InitializeComponent();
            cbMotor1Num.ItemsSource = motorItems;
            cbMotor2Num.ItemsSource = motorItems;
            // The items are the CANFrameFormat values themselves, so SelectedItem can be cast
            // straight back to the enum.
            cbFrameFormat.ItemsSource = Enum.GetValues(typeof(CANFrameFormat));
        }

        /// <summary>
        /// New project: the fields start from the first device template.
        /// </summary>
        public void Setup(ProjectSetting projectSetting)
        {
            // With a null or empty template list nothing is filled and cbDeviceType has no choice,
            // so ConvertFrameToData later returns without setting DeviceUnit.
            if (projectSetting != null && projectSetting.DeviceUnitList != null && projectSetting.DeviceUnitList.Count > 0)
            {
                cbDeviceType.ItemsSource = projectSetting.DeviceUnitList;
                cbDeviceType.SelectedIndex = 0;
                ShowData(projectSetting.DeviceUnitList[0]);
            }
        }

        /// <summary>
        /// Edit: the fields start from the unit, and its channel list and flags are kept.
        /// </summary>
        public void Setup(ProjectSetting projectSetting, DeviceUnit deviceUnit)
        {
            Setup(projectSetting);
            editDeviceUnit = deviceUnit;
            if (projectSetting != null && projectSetting.DeviceUnitList != null)
            {
                // Find gives null when no template has the unit's device type. Setting
                // SelectedItem to null clears the choice, and ConvertFrameToData then returns
                // early.
                cbDeviceType.SelectedItem = projectSetting.DeviceUnitList.Find(item => item.DeviceType == deviceUnit.DeviceType);
            }
            // Runs after the type is chosen so the element list is rebuilt for this device's
            // MaxElementNum and the unit's own values replace the template's.
            ShowData(deviceUnit);
        }

        public void ConvertFrameToData()
        {
            DeviceUnit template = cbDeviceType.SelectedItem as DeviceUnit;
            if (template == null)
            {
                return;
            }
            DeviceUnit deviceUnit = new DeviceUnit(template);
            // With no element count chosen, the template's maximum is used.
            deviceUnit.ElementNum = cbElementNum.SelectedItem is int ? (int)cbElementNum.SelectedItem : template.MaxElementNum;
            deviceUnit.HormonicIsUsed = chkHormonic.IsChecked == true;
            deviceUnit.Hormonic = ParseInt(tbHormonic.Text, template.Hormonic);
            deviceUnit.Motor1IsUsed = chkMotor1.IsChecked == true;
            // SelectedIndex −1, meaning no choice, gives 0 motors here, and the same holds for
            // Motor2Num.
            deviceUnit.Motor1Num = cbMotor1Num.SelectedIndex + 1;
            deviceUnit.Motor2IsUsed = chkMotor2.IsChecked == true;
            deviceUnit.Motor2Num = cbMotor2Num.SelectedIndex + 1;
            deviceUnit.DeviceIP = tbDeviceIP.Text.Trim();
            deviceUnit.FrameFormat = cbFrameFormat.SelectedItem is CANFrameFormat ? (CANFrameFormat)cbFrameFormat.SelectedItem : CANFrameFormat.STD;
            deviceUnit.StartAddress = ParseInt(tbStartAddress.Text, template.StartAddress);
            // Max turns "nothing selected" (−1) into 0.
            deviceUnit.EndianType = Math.Max(cbEndianType.SelectedIndex, 0);
            deviceUnit.ScanInterval = ParseInt(tbScanInterval.Text, template.ScanInterval);
            double baudRate;
            // double.TryParse uses the current culture, as ToString in ShowData does, so a shown
            // value parses back.
            deviceUnit.BaudeRate = double.TryParse(tbBaudeRate.Text, out baudRate) ? baudRate : template.BaudeRate;

            // Elements 1..ElementNum, one Sigma group per two elements, Other, then the motors.
            int buttonVisible = 0;
            // Example: ElementNum 3 sets bits elementStart to elementStart+2. Since 3 / 2 = 1, it
            // sets only sigmaStart. Motor1 checked with 2 motors and Motor2 unchecked gives
            // motorCount 2, which sets motorStart and motorStart+1. The motorEnd test stops any
            // motor bit at or past motorEnd.
            for (int i = 0; i < deviceUnit.ElementNum; i++)
            {
                buttonVisible |= 1 << (DeviceUnit.elementStart + i);
            }
            for (int i = 0; i < deviceUnit.ElementNum / 2; i++)
            {
                buttonVisible |= 1 << (DeviceUnit.sigmaStart + i);
            }
            buttonVisible |= 1 << DeviceUnit.otherStart;
            // An unchecked motor adds nothing, whatever count is chosen for it.
            int motorCount = (deviceUnit.Motor1IsUsed ? deviceUnit.Motor1Num : 0) + (deviceUnit.Motor2IsUsed ? deviceUnit.Motor2Num : 0);
            for (int i = 0; i < motorCount && DeviceUnit.motorStart + i < DeviceUnit.motorEnd; i++)
            {
                buttonVisible |= 1 << (DeviceUnit.motorStart + i);
            }
            deviceUnit.ButtonVisible = buttonVisible;

            if (editDeviceUnit != null)
            {
                // The old selection bits are taken as they were, without masking them by the new
                // visible bits.
                deviceUnit.ButtonSelected = editDeviceUnit.ButtonSelected;
                deviceUnit.HideUsedFunctionChannel = editDeviceUnit.HideUsedFunctionChannel;
                deviceUnit.AddFixedChannel = editDeviceUnit.AddFixedChannel;
                // Carries the edited unit's channels over, so changing the settings keeps the
                // channels already arranged.
                deviceUnit.CANChannelList = editDeviceUnit.CANChannelList;
            }
            else
            {
                deviceUnit.ButtonSelected = buttonVisible;
            }
            DeviceUnit = deviceUnit;
        }

        private void ShowData(DeviceUnit deviceUnit)
        {
            UpdateElementNumItems();
            // An ElementNum of 0 or less shows the device's maximum instead.
            cbElementNum.SelectedItem = deviceUnit.ElementNum > 0 ? deviceUnit.ElementNum : deviceUnit.MaxElementNum;
            chkHormonic.IsChecked = deviceUnit.HormonicIsUsed;
            tbHormonic.Text = deviceUnit.Hormonic.ToString();
            chkMotor1.IsChecked = deviceUnit.Motor1IsUsed;
            // A motor count of 0 or less shows the first item.
            cbMotor1Num.SelectedIndex = Math.Max(deviceUnit.Motor1Num - 1, 0);
            chkMotor2.IsChecked = deviceUnit.Motor2IsUsed;
            cbMotor2Num.SelectedIndex = Math.Max(deviceUnit.Motor2Num - 1, 0);
            tbDeviceIP.Text = deviceUnit.DeviceIP;
            cbFrameFormat.SelectedItem = deviceUnit.FrameFormat;
            tbStartAddress.Text = deviceUnit.StartAddress.ToString();
            cbEndianType.SelectedIndex = deviceUnit.EndianType;
            tbScanInterval.Text = deviceUnit.ScanInterval.ToString();
            tbBaudeRate.Text = deviceUnit.BaudeRate.ToString();
        }

        /// <summary>
        /// ElementNum can be 1..MaxElementNum of the chosen device.
        /// </summary>
        private void UpdateElementNumItems()
        {
            DeviceUnit template = cbDeviceType.SelectedItem as DeviceUnit;
            object selected = cbElementNum.SelectedItem;
            // The earlier choice is kept when the new range still holds it; otherwise the largest
            // count is chosen. Example: 4 was chosen and the new maximum is 2. The items become 1
            // and 2, 4 is not found, SelectedIndex is −1, and so 2 is chosen. With no template the
            // list is empty and the index goes to −1.
            cbElementNum.ItemsSource = template != null ? Enumerable.Range(1, template.MaxElementNum).ToList() : new List<int>();
            cbElementNum.SelectedItem = selected;
            if (cbElementNum.SelectedIndex < 0)
            {
                cbElementNum.SelectedIndex = cbElementNum.Items.Count - 1;
            }
        }

        private void OnDeviceTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateElementNumItems();
        }

        private static int ParseInt(string text, int defaultValue)
        {
            int value;
            // int.TryParse uses the current culture; empty, non-numeric or out-of-range text gives
            // defaultValue.
            return int.TryParse(text, out value) ? value : defaultValue;
        }
    }
}
