/*
 * Holds a whole adapter configuration: communication settings, a channel range, a Modbus register
 * number and an ordered list of CAN messages, each owning its signals. Signals are reached either
 * through their message or by one flat index running through the messages in list order. The file
 * writer numbers signals in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MelviRix.Device.CAN
{
    [DataContract]
    public class CANAdapterSetting
    {
        [DataMember]
        public CANAdapterCommSetting CommSetting { get; set; }

        [DataMember]
        public int StartCommChannelNo { get; set; }

        [DataMember]
        public int EndCommChannelNo { get; set; }
        
        /// <summary>
        /// DataContractSerializer does not run the constructor, so this stays null if absent from
        /// the data. GetMessageByID, GetMessageNum, GetSignalNum and Reset check for that.
        /// </summary>
        [DataMember]
        private List<CANMessageSetting> messages;

        [DataMember]
        public int ModbusServerRegisterNo { get; set; }

        public CANAdapterSetting()
        {
            messages = new List<CANMessageSetting>();
            CommSetting = new CANAdapterCommSetting();
            StartCommChannelNo = -1;
            EndCommChannelNo = -1;
        }

        public void AddMessage(CANMessageSetting message)
        {
            messages.Add(message);
        }

        /// <summary>
        /// Returns the first message with that ID, so a duplicate ID later in the list is never
        /// found; null when none matches.
        /// </summary>
        public CANMessageSetting GetMessageByID(int messageID)
        {
            CANMessageSetting message = null;
            if (messages != null)
            {
                for (int i = 0; i < messages.Count && message == null; i++)
                {
                    if (messages[i].MessageID == messageID)
                        message = messages[i];
                }
            }

            return message;
        }

        /// <summary>
        /// An index past the end gives null; a negative index throws ArgumentOutOfRangeException
        /// from the list.
        /// </summary>
        public CANMessageSetting GetMessage(int index)
        {
            CANMessageSetting message =  null;
            if(index<messages.Count)
                message=messages[index];

            return message;
        }

        public int GetMessageNum()
        {
            if (messages != null)
                return messages.Count;
            else
                return 0;
        }

        public int GetSignalNum()
        {
            int signalCount = 0;
            if (messages != null)
            {
                foreach (CANMessageSetting message in messages)
                    signalCount+=message.GetSignalNum();
            }

            return signalCount;
        }

        /// <summary>
        /// Walks the messages, keeping each one's flat range. With messages of 3 and 2 signals,
        /// index 4 lies in [3,5) and gives the second message's signal 1. An index outside all
        /// ranges gives null.
        /// </summary>
        public CANSignalSetting GetSignal(int index)
        {
            CANSignalSetting signal=null;

            int totalSignalNum=GetSignalNum();
            int totalMessageNum = GetMessageNum();
            int messageIndex=-1;
            int signalIndex=-1;
            int tempCount=0;
            int totalCount=0;
            for (int i = 0; i < totalMessageNum && messageIndex < 0; ++i )
            {
                CANMessageSetting message = GetMessage(i);
                tempCount = totalCount;
                totalCount += message.GetSignalNum();
                if (index >= tempCount && index < totalCount)
                {
                    messageIndex = i;
                    signalIndex = index - tempCount;
                }
            }

            if (messageIndex >= 0 && signalIndex >= 0)
                signal = GetMessage(messageIndex).GetSignal(signalIndex);

            return signal;
        }

        /// <summary>
        /// Truncates the stored double, so 250000.9 becomes 250000; a null CommSetting gives 0.
        /// </summary>
        public int GetBaudeRate()
        {
            double baudRate = 0;
            if (CommSetting != null)
                baudRate = CommSetting.BaudeRate;

            return (int)baudRate;
        }

        /// <summary>
        /// Clears only the messages; the communication settings, channel range and register number
        /// are kept.
        /// </summary>
        public void Reset()
        {
            if (messages == null)
                messages = new List<CANMessageSetting>();
            else
                messages.Clear();
        }

    }
}
