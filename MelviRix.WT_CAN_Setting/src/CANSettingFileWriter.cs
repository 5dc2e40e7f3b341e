/*
 * Writes a device unit's CAN settings to an ASCII text file. Write opens the file, then calls
 * WriteFileHeader and WriteMessages, which both write through the sw field that exists only during
 * that call. The file holds six header lines. When a channel list exists, fixed-channel lines of
 * three fields each follow. Next comes a line with the count of signal lines, and then one
 * comma-separated line for each remaining channel.
 */
using System;
using MelviRix.WT_CAN_Setting;
using System.IO;
using System.Text;
using MelviRix.SerialNo;
using System.Collections.Generic;
using System.Linq;

namespace MelviRix.WT_CAN_Setting
{
     public class CANSettingFileWriter
    {
        private StreamWriter sw;
        private string fileMark = "WT-CAN Setting File";
        private int fileVersion = 1;

        public CANSettingFileWriter()
        {
        }

        public bool Write(DeviceUnit deviceUnit, string path)
        {
            bool result = false;

            if (deviceUnit != null)
            {
                // FileMode.Create overwrites an existing file. An exception from opening or
                // writing is not caught here, so it reaches the caller and true is not returned.
                FileStream fs = new FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                sw = new StreamWriter(fs, Encoding.ASCII);
                sw.AutoFlush = true;

                try
                {
                    //Write File Header
                    WriteFileHeader(deviceUnit);
                    WriteMessages(deviceUnit);
                }
                finally
                {
                    // Close the file, also when writing failed
                    sw.Close();
                    fs.Close();
                    sw.Dispose();
                    sw = null;
                }

                result = true;
            }

            return result;
        }

        private void WriteFileHeader(DeviceUnit deviceUnit)
        {
            // Does nothing when sw is null, which is the case outside a Write call.
            if (sw != null)
            {
                sw.WriteLine(this.fileMark);  //WT-CAN Setting File
                sw.WriteLine(this.fileVersion.ToString());  //Version Number
                double baudRate = deviceUnit.BaudeRate;
                sw.WriteLine(baudRate.ToString());
                sw.WriteLine(deviceUnit.DeviceIP);  //IP                
                sw.WriteLine(deviceUnit.DeviceType);  //Device Type
                sw.WriteLine(deviceUnit.ScanInterval.ToString());  //Scan Interval
            }
        }

        private void WriteMessages(DeviceUnit deviceUnit)
        {
            // Counts only the numbered signal lines; fixed lines are not included.
            int messageNo = 0;
            string output = "";
            var channelList = deviceUnit.CANChannelList;

            //write the first two fixed channels
            if (channelList != null)
            {
                // The first two channels are written as fixed only when AddFixedChannel is set and
                // there are at least two channels. Otherwise two placeholder lines with ID -1 are
                // built from channel 0, or from the device unit's format for an empty list.
                if (deviceUnit.AddFixedChannel && channelList.Count >= DeviceUnit.fixedConfigCount)
                {
                    for (int i = 0; i < DeviceUnit.fixedConfigCount; i++)
                    {
                        output += GenerateSettingSignalLine(channelList[i], channelList[i].MessageID) + "\r\n";
                    }
                }
                else//add dummy fixed channels
                {
                    for (int i = 0; i < DeviceUnit.fixedConfigCount; i++)
                    {
                        output += GenerateSettingSignalLine(channelList.Count > 0 ? channelList[0] : new ChannelBase { FrameFormat = deviceUnit.FrameFormat, EndianType = deviceUnit.EndianType }, -1) + "\r\n";
                    }
                }
            }
            // The lines already end in \r\n, so Write is used rather than WriteLine. With a null
            // channel list nothing is written here.
            sw.Write(output);

            //write other signals
            output = "";

            // With AddFixedChannel set, the first fixedConfigCount channels are skipped even when
            // dummy lines were written, so a list no longer than that gives no signal lines and a
            // count of 0.
            for (int i = deviceUnit.AddFixedChannel == true ? DeviceUnit.fixedConfigCount : 0; channelList != null && i < channelList.Count; i++)
            {
                string signalLine = GenerateSignalLine(++messageNo, channelList[i]);
                output += signalLine + "\r\n";
            }

            // The count line comes before the signal lines it counts, which is why those lines are
            // first collected in output.
            sw.WriteLine(messageNo);
            sw.Write(output);
        }

        private string GenerateSignalLine(int no, ChannelBase channel)
        {
            string spliter = ",";
            var strs = new List<string>();
            strs.Add(no.ToString());
            strs.Add(channel.MessageID.ToString());//CAN No. 控制綁 ID;使得US端不用控制ID與CAN No. 的換算
            strs.Add(((int)channel.FrameFormat).ToString());
            strs.Add(channel.EndianType.ToString());
            // For EndianType 0 the start bit is reduced by 24, so 31 becomes 7; any other endian
            // type keeps the start bit as it is.
            strs.Add((channel.StartBit- (channel.EndianType == 0 ? 24 : 0)).ToString());
            strs.Add(channel.Parameter);
            // The optional fields are appended in this fixed order, so a line has six to nine
            // fields, and the position of each later field depends on which options are present.
            if(channel.SecondaryParameter != null)
                strs.Add(channel.SecondaryParameter);
            if(channel.ParameterExEnable)
                strs.Add(channel.ParameterEx);
            if(channel.HarmonicEnable)
                strs.Add(channel.Harmonic.ToString());

            return string.Join(spliter, strs);
        }

        private string GenerateSettingSignalLine(ChannelBase channel, long id)
        {

            string spliter = ",";
            var strs = new List<string>();
            // Fixed lines carry only the ID, the frame format as an int and the endian type, with
            // no line number or start bit.
            strs.Add(id.ToString());
            strs.Add(((int)channel.FrameFormat).ToString());
            strs.Add(channel.EndianType.ToString());

            return string.Join(spliter, strs);
        }
    }
}
