/*
 * Holds CAN command definitions. A CommandChannel pairs a parameter with its encoding in decimal
 * and in hex, and CommandParameter groups display texts, element options and a list of such
 * channels. The copy constructor derives a new channel from an existing one by swapping one
 * character of its encoding.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MelviRix.WT_CAN_Setting;
namespace MelviRix.WT_CAN_Setting
{
    public class CommandChannel
    {
        public string CommandParameter { get; set; }
        public string CommandEncoding { get; set; }
        public string CommandEncodingHex { get; set; }

        public CommandChannel() { }

        public CommandChannel(CommandChannel channel, int elementIndex, string elementParameter) 
        {
            this.CommandParameter = channel.CommandParameter;

            string commandEncoding = channel.CommandEncoding;
            if (elementIndex >= 0)
            {
                // A negative index keeps the encoding as it is; otherwise the single character at
                // the index is replaced by the whole element string, so "1204" with index 2 and
                // "3" gives "1234".
                commandEncoding = commandEncoding.Remove(elementIndex, 1);
                commandEncoding = commandEncoding.Insert(elementIndex, elementParameter);
            }
            this.CommandEncoding = commandEncoding;

            // The encoding is parsed as a decimal int and shown as uppercase hex padded to four
            // digits, so "1234" becomes "0x04D2"; longer hex is not shortened.
            string commandEncodingHex = Convert.ToString(int.Parse(this.CommandEncoding), 16).ToUpper();
            while (commandEncodingHex.Length < 4)
            {
                commandEncodingHex = commandEncodingHex.Insert(0, "0");
            }
            this.CommandEncodingHex = "0x" + commandEncodingHex;
        }
    }

    public class CommandParameter
    {
        public string Parameter1Disp { get; set; }
        public string Parameter2Disp { get; set; }
        public int ElementParameterIndex;
        public List<string> ElementParameterList;

        public List<CommandChannel> CommandChannelList;
        public CommandParameter() { }
    }
}
