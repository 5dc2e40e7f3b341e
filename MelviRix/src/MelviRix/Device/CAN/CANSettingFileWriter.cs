/*
 * Writes a CANAdapterSetting as an ASCII text file. A header of file mark, version, baud rate and
 * signal count comes first, then one comma-separated line per signal, numbered from 1 across all
 * messages in order. Write opens the stream and hands it to the header and message steps through
 * the sw field, so those steps work only during a Write call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;

namespace MelviRix.Device.CAN
{
    public class CANSettingFileWriter
    {
        private string fileMark = "canbus setting file";
        private int fileVersion = 1;

        /// <summary>
        /// Set only while Write runs. WriteFileHeader checks for null but WriteMessages does not,
        /// so one instance must not run two writes at once.
        /// </summary>
        StreamWriter sw = null;

        public CANSettingFileWriter()
        {

        }

        /// <summary>
        /// FileMode.Create replaces an existing file. A null setting returns false without creating
        /// one. A write exception closes the file and propagates, so true means both steps
        /// finished.
        /// </summary>
        public bool Write(CANAdapterSetting setting, string path)
        {
            bool success = false;
            if (setting != null)
            {
                FileStream file=new FileStream(path, FileMode.Create, FileAccess.Write);
                // ASCII encoding turns every non-ASCII character into '?', so names containing
                // such characters change in the file.
                sw = new StreamWriter(file, Encoding.ASCII);
                sw.AutoFlush = true;
                try
                {
                    WriteFileHeader( setting);
                    WriteMessages(setting);
                }
                finally
                {
                    // Closed also when writing failed.
                    sw.Close();
                    file.Close();
                    sw.Dispose();
                    sw = null;
                }
                success = true;
            }

            return success;
        }

        private void WriteFileHeader(CANAdapterSetting setting)
        {
            if (sw != null)
            {
                sw.WriteLine(fileMark);
                sw.WriteLine(fileVersion.ToString());
                int baudRate = setting.GetBaudeRate();
                sw.WriteLine(baudRate.ToString());
                int signalNum = setting.GetSignalNum();
                // Counts the same message and signal lists that WriteMessages walks, so this
                // number matches the lines that follow.
                sw.WriteLine(signalNum);
            }
        }

        private void WriteMessages(CANAdapterSetting setting)
        {
            // Pre-incremented below, so the first signal line is numbered 1.
            int signalNo = 0;
            for (int i = 0; i < setting.GetMessageNum(); i++)
            {
                CANMessageSetting message = setting.GetMessage(i);

                for (int j = 0; j < message.GetSignalNum(); j++)
                {
                    CANSignalSetting signal = message.GetSignal(j);
                    sw.WriteLine(GenerateSignalLine(++signalNo, message, signal));
                }
            }
        }

        /// <summary>
        /// The field order is fixed: number, message ID, frame format, byte length, start bit, bit
        /// size, value type, endian, factor, offset, message name, signal name, unit, maximum,
        /// minimum. Maximum comes before minimum. Numbers are written with a decimal point in any
        /// locale, since a comma would split the field.
        /// </summary>
        private string GenerateSignalLine(int no, CANMessageSetting message, CANSignalSetting signal)
        {
            // A 64-bit standard message with ID 256 holding a 16-bit unsigned little-endian signal
            // at bit 0, with factor 0.1, offset 0, range 0..100 and no unit, gives
            // "1,256,0,8,0,16,0,0,0.1,0,Msg,Sig,,100,0".
            string result = "";
            string split = ",";
            List<string> components = new List<string>();
            components.Add(no.ToString());
            components.Add(message.MessageID.ToString());
            components.Add(((int)message.FrameFormat).ToString());
            components.Add((message.MessageBitSize / 8).ToString());
            components.Add(signal.StartBit.ToString());
            components.Add(signal.BitSize.ToString());
            components.Add(((int)signal.ValueType).ToString());
            components.Add(((int)signal.EndianType).ToString());
            components.Add(signal.Factor.ToString(CultureInfo.InvariantCulture));
            components.Add(signal.Offset.ToString(CultureInfo.InvariantCulture));
            components.Add(message.MessageName);
            components.Add(signal.SignalName);
            components.Add(ConvertUnit(signal.Unit));
            components.Add(signal.Maximum.ToString(CultureInfo.InvariantCulture));
            components.Add(signal.Minimum.ToString(CultureInfo.InvariantCulture));
            result = string.Join(split, components.ToArray());
            return result;
        }

        /// <summary>
        /// Only "°" maps to "^"; every other unit, null included, is written as an empty field.
        /// </summary>
        private string ConvertUnit(string unit)
        {
            string ret = "";
            if (unit == "°")
                ret = "^";
            return ret;
        }
    }
}
