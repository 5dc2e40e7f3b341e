/*
 * Describes one signal inside a CAN message as a data contract: bit position and size, value type,
 * byte order, scaling, unit, range and the channel and load numbers it is assigned.
 */
using System;
using System.Runtime.Serialization;

namespace MelviRix.Device.CAN
{
    [DataContract]
    public class CANSignalSetting
    {
        [DataMember]
        public string SignalName { get; set; }
        [DataMember]
        public int MessageID { get; set; }
        [DataMember]
        public int CommChannelNo { get; set; }
        /// <summary>
        /// StartBit and BitSize are written unchanged into the signal's file line.
        /// </summary>
        [DataMember]
        public int StartBit { get; set; }
        [DataMember]
        public int BitSize { get; set; }
        [DataMember]
        public CANEndianType EndianType { get; set; }
        [DataMember]
        public CANValueType ValueType { get; set; }
        /// <summary>
        /// The file keeps this only as "^" when it is "°"; any other unit is written empty.
        /// </summary>
        [DataMember]
        public string Unit { get; set; }
        /// <summary>
        /// Factor, Offset, Minimum and Maximum are written with the invariant culture, so the file
        /// always uses a decimal point.
        /// </summary>
        [DataMember]
        public double Factor { get; set; }
        [DataMember]
        public double Offset { get; set; }
        [DataMember]
        public double Minimum { get; set; }
        [DataMember]
        public double Maximum { get; set; }
        [DataMember]
        public int SigLoadNo { get; set; }

        public CANSignalSetting()
        {

        }

    } 
}
