/*
 * Holds plain data objects for the settings UI: a grid-row copy of an adapter's network and baud
 * settings, and a name-value pair for combo box entries.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WT_CAN_Setting
{
    public class CANAdapterCommSettingItem
    {
        public string IP { get; set; }

        public string Alias { get; set; }

        public string SubnetMask { get; set; }

        public string GateWay { get; set; }

        public string MacAddress { get; set; }

        public double BaudeRate { get; set; }

        /// <summary>
        /// Copies all six fields from the device setting, BaudeRate included.
        /// </summary>
        public CANAdapterCommSettingItem(MelviRix.Device.CAN.CANAdapterCommSetting setting)
        {
            this.IP = setting.IP;
            this.Alias = setting.Alias;
            this.SubnetMask = setting.SubnetMask;
            this.GateWay = setting.GateWay;
            this.MacAddress = setting.MacAddress;
            this.BaudeRate = setting.BaudeRate;
        }
    }

    public class ComboBoxDataItem
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public ComboBoxDataItem(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
