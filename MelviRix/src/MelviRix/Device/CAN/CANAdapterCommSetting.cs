/*
 * Holds one CAN adapter's network address, alias, MAC address and bit rate as a data contract. A
 * copy helper supports editing, and a check tells whether a changed setting differs in the values
 * pushed to the adapter.
 */
using System.Runtime.Serialization;

namespace MelviRix.Device.CAN
{
    [DataContract]
    public class CANAdapterCommSetting
    {
        [DataMember]
        public string IP { get; set; }
        /// <summary>
        /// Alias has no DataMember, so it is dropped when the setting is serialized.
        /// </summary>
        public string Alias { get; set; }
        [DataMember]
        public string SubnetMask { get; set; }
        [DataMember]
        public string GateWay { get; set; }
        [DataMember]
        public string MacAddress { get; set; }
        [DataMember]
        public double BaudeRate { get; set; }

        /// <summary>
        /// MacAddress and Alias stay null here; the bit rate starts at 1000000.
        /// </summary>
        public CANAdapterCommSetting()
        {
            IP = "";
            SubnetMask = "";
            GateWay = "";
            BaudeRate = 1000000;
        }

        /// <summary>
        /// Compares with ordinary string equality, so "" and null count as different; alias, MAC
        /// address and bit rate never trigger a send.
        /// </summary>
        public bool NeedSendToAdapter(CANAdapterCommSetting newSetting)
        {
            // Not include Baude Rate

            return IP != newSetting.IP ||
                   SubnetMask != newSetting.SubnetMask ||
                   GateWay != newSetting.GateWay;
        }

        public static CANAdapterCommSetting Clone(CANAdapterCommSetting source)
        {
            CANAdapterCommSetting ret = new CANAdapterCommSetting();
            ret.IP = source.IP;
            ret.Alias = source.Alias;
            ret.SubnetMask = source.SubnetMask;
            ret.GateWay = source.GateWay;
            ret.MacAddress = source.MacAddress;
            ret.BaudeRate = source.BaudeRate;
            return ret;
        }
    }
}
