/*
 * One CAN message: its name, frame format, ID, start byte, bit size and the ordered signals it
 * carries. Signals are found by name or by position, with position following AddSignal order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MelviRix.Device.CAN
{
    [DataContract]
    public class CANMessageSetting
    {
        [DataMember]
        public string MessageName { get; set; }
        [DataMember]
        public CANFrameFormat FrameFormat { get; set; }
        [DataMember]
        public int StartByte { get; set; }
        [DataMember]
        public int MessageID { get; set; }
        /// <summary>
        /// The file writer divides this by 8 for the byte length, so 64 gives 8 and 60 gives 7.
        /// </summary>
        [DataMember]
        public int MessageBitSize { get; set; }
        /// <summary>
        /// Deserialization skips the constructor, so this can be null. Only GetSignalNum checks for
        /// that.
        /// </summary>
        [DataMember]
        private List<CANSignalSetting> signals;

        public CANMessageSetting()
        {
            signals = new List<CANSignalSetting>();
        }

        public void AddSignal(CANSignalSetting signal)
        {
            signals.Add(signal);
        }

        /// <summary>
        /// The first signal with that SignalName; null when none matches.
        /// </summary>
        public CANSignalSetting GetSignal(string name)
        {
            return signals.FirstOrDefault(signal => signal.SignalName == name);
        }

        /// <summary>
        /// An index past the end gives null; a negative index throws ArgumentOutOfRangeException.
        /// </summary>
        public CANSignalSetting GetSignal(int index)
        {
            CANSignalSetting signal = null;
            if (index < signals.Count)
                signal = signals[index];

            return signal;
        }

        public int GetSignalNum()
        {
            if (signals != null)
                return signals.Count;
            else
                return 0;
        }

    }
}
