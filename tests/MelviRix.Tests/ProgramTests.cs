/*
 * Unit tests that exercise the program's file writers, project persistence, command encoding,
 * licence loading and status-bar texts by building channel and device objects in memory and
 * checking the exact text or values that come back. A shared helper builds channels with one fixed
 * scaling, so the expected DBC and settings lines can be written out literally. The licence and
 * culture tests change static or process-wide state and restore it in finally blocks, so other
 * tests still see the original values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using MelviRix.Device.CAN;
using MelviRix.SerialNo;
using MelviRix.WT_CAN_Setting;
using Xunit;

namespace MelviRix.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Every channel gets 32 bits, factor 2, offset -1, range -10..10, unit "W" and extended
        /// frame format. Names come from the inputs: message 0x100 becomes "MSG_256" and parameter
        /// "P" becomes signal "P1". Only Element channels get SecondaryParameter "1"; other types
        /// get null.
        /// </summary>
        private static FunctionChannel Channel(ChannelTypes type, string parameter, int messageID, int startBit, int endianType = 0, CANValueType valueType = CANValueType.Float)
        {
            return new FunctionChannel(new ChannelBase
            {
                ChannelType = type, Parameter = parameter, SecondaryParameter = type == ChannelTypes.Element ? "1" : null,
                MessageID = messageID, StartBit = startBit, EndianType = endianType, FrameFormat = CANFrameFormat.XTD, ValueType = valueType,
                MsgName = "MSG_" + messageID, SingleName = parameter + "1", BitCount = 32, Factor = 2, Offset = -1, ScaleMax = 10, ScaleMin = -10, Uint = "W",
            });
        }

        /// <summary>
        /// Returns a unique name in the temp folder without creating anything. The DBC test relies
        /// on this to build a parent folder that does not exist.
        /// </summary>
        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void DbcFileDeclaresMessagesSignalsAndFloatTypes()
        {
            ObservableCollection<FunctionChannel> channels = new ObservableCollection<FunctionChannel>
            {
                Channel(ChannelTypes.Element, "P", 0x100, 24),
                Channel(ChannelTypes.Element, "Q", 0x100, 56, 0, CANValueType.Double),
                Channel(ChannelTypes.Motor, "Speed", 0x101, 0, 1, CANValueType.Unsigned),
            };
            string path = TempFile();

            // Message IDs appear with bit 31 set for extended frames, so 0x100 is written as
            // 2147483648 + 256 = 2147483904. With byte order 0 the DBC start bit differs from the
            // channel's StartBit: 24 becomes 7 and 56 becomes 39. Float and Double signals are
            // marked signed ("-"), while the Unsigned motor channel is "+".
            Assert.True(DBCFileHelper.WriteDBCFile(path, channels, false));
            string text = File.ReadAllText(path);
            Assert.Contains("\r\nBO_ 2147483904 MSG_256: 8 WTCANAdapter\r\n SG_ P1 : 7|32@0- (2,-1) [-10|10] \"W\" WTCANHost\r\n SG_ Q1 : 39|32@0- ", text);
            Assert.Contains("\r\nBO_ 2147483905 MSG_257: 8 WTCANAdapter\r\n SG_ Speed1 : 0|32@1+ (2,-1)", text);
            // Per the DBC format, value type 1 marks float and 2 marks double. The unsigned
            // channel must get no SIG_VALTYPE_ line at all.
            Assert.Contains("SIG_VALTYPE_ 2147483904 P1 : 1;\r\nSIG_VALTYPE_ 2147483904 Q1 : 2;\r\n", text);
            Assert.DoesNotContain("Speed1 : 0;", text);

            // Passing true swaps the sending and receiving node names on messages and signals.
            Assert.True(DBCFileHelper.WriteDBCFile(path, channels, true));
            Assert.Contains("BO_ 2147483904 MSG_256: 8 WTCANHost\r\n SG_ P1 : 7|32@0- (2,-1) [-10|10] \"W\" WTCANAdapter", File.ReadAllText(path));
            // A write into a missing folder, or with a null channel list, reports failure as false
            // rather than throwing.
            Assert.False(DBCFileHelper.WriteDBCFile(Path.Combine(TempFile(), "missing", "out.dbc"), channels, false));
            Assert.False(DBCFileHelper.WriteDBCFile(path, null, false));
        }

        [Fact]
        public void AdapterSettingsFileHasHeaderFixedLinesCountAndSignals()
        {
            FunctionChannel harmonic = Channel(ChannelTypes.Element, "UK", 258, 56);
            harmonic.HarmonicEnable = true;
            harmonic.Harmonic = 3;
            FunctionChannel other = Channel(ChannelTypes.Other, "ETA1", 259, 24);
            other.ParameterExEnable = true;
            other.ParameterEx = "X";
            DeviceUnit unit = new DeviceUnit
            {
                BaudeRate = 500000, DeviceIP = "192.168.0.20", DeviceType = DeviceTypes.WT5000, ScanInterval = 100, AddFixedChannel = true,
                CANChannelList = new ObservableCollection<FunctionChannel>
                {
                    Channel(ChannelTypes.Fixed, "COMMAND", 256, 24), Channel(ChannelTypes.Fixed, "RESULT", 257, 24),
                    Channel(ChannelTypes.Element, "URMS", 258, 24), harmonic, other,
                },
            };
            string path = TempFile();

            // Expected layout: a header, "1", baud rate, IP, device type and scan interval, then
            // two fixed-channel lines, a count, and one numbered line per other channel. With
            // AddFixedChannel set, the two Fixed channels supply the message IDs 256 and 257 and
            // are left out of the count, giving 3 of 5. The harmonic channel adds its order
            // (",3"), and the ParameterEx channel ends in "X". Start bit 56 is written as 32 in
            // the fifth field, while start bit 24 is written as 0.
            Assert.True(new MelviRix.WT_CAN_Setting.CANSettingFileWriter().Write(unit, path));
            Assert.Equal(new[]
            {
                "WT-CAN Setting File", "1", "500000", "192.168.0.20", "WT5000", "100",
                "256,1,0", "257,1,0", "3",
                "1,258,1,0,0,URMS,1", "2,258,1,0,32,UK,1,3", "3,259,1,0,0,ETA1,X",
            }, File.ReadAllLines(path));

            // Without fixed channels the two lines become "-1" placeholders, and all five channels
            // are counted and numbered, COMMAND first.
            unit.AddFixedChannel = false;
            Assert.True(new MelviRix.WT_CAN_Setting.CANSettingFileWriter().Write(unit, path));
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(new[] { "-1,1,0", "-1,1,0", "5" }, new[] { lines[6], lines[7], lines[8] });
            Assert.Equal("1,256,1,0,0,COMMAND", lines[9]);

            // No channel at all: the placeholders take the device unit's format.
            unit.FrameFormat = CANFrameFormat.XTD;
            unit.CANChannelList.Clear();
            Assert.True(new MelviRix.WT_CAN_Setting.CANSettingFileWriter().Write(unit, path));
            Assert.Equal(new[] { "-1,1,0", "-1,1,0", "0" }, File.ReadAllLines(path)[6..]);
            Assert.False(new MelviRix.WT_CAN_Setting.CANSettingFileWriter().Write(null, path));
        }

        [Fact]
        public void SavedProjectComesBackUnchangedAndBadTextGivesNull()
        {
            ProjectSaveSetting saved = new ProjectSaveSetting
            {
                Version = 0,
                DeviceUnit = new DeviceUnit
                {
                    DeviceType = DeviceTypes.WT1800E, ElementNum = 3, StartAddress = 1792, BaudeRate = 250000, AddFixedChannel = true, ButtonVisible = 0x407,
                    CANChannelList = new ObservableCollection<FunctionChannel>
                    {
                        Channel(ChannelTypes.Element, "PF", 1792, 24),
                        new FunctionChannel(new ChannelBase { ScaleMax = 10, ScaleMin = 5 }), new FunctionChannel(new ChannelBase { ScaleMin = -10, ScaleMax = -5 }),
                    },
                    CommandItems = new List<CommandParameter> { new CommandParameter { Parameter1Disp = "电压", ElementParameterIndex = 1, ElementParameterList = new List<string> { "1", "2" } } },
                },
            };
            string json;
            // Both conversions are extension methods with out parameters. The object is serialized
            // and read back to compare field by field.
            saved.ObjectToJsonString(out json);
            ProjectSaveSetting opened;
            json.JsonStringToObject(out opened);

            Assert.Equal(DeviceTypes.WT1800E, opened.DeviceUnit.DeviceType);
            Assert.Equal(0x407, opened.DeviceUnit.ButtonVisible);
            Assert.Equal(250000, opened.DeviceUnit.BaudeRate);
            Assert.True(opened.DeviceUnit.AddFixedChannel);
            FunctionChannel channel = opened.DeviceUnit.CANChannelList[0];
            // DispToolTip is expected as "Element1", joining the channel type with its secondary
            // parameter.
            Assert.Equal(new object[] { "PF", "PF1", "MSG_1792", 24, CANFrameFormat.XTD, CANValueType.Float, 2.0, -10.0, 10.0, "W", "Element1" },
                         new object[] { channel.Parameter, channel.SingleName, channel.MsgName, channel.StartBit, channel.FrameFormat, channel.ValueType, channel.Factor, channel.ScaleMin, channel.ScaleMax, channel.Uint, channel.DispToolTip });
            // Ranges wholly above or below zero survive the copy and the load.
            Assert.Equal(5, new ChannelBase(saved.DeviceUnit.CANChannelList[1]).ScaleMin);
            Assert.Equal(new[] { 5.0, 10.0, -10.0, -5.0 }, new[] { saved.DeviceUnit.CANChannelList[1].ScaleMin, saved.DeviceUnit.CANChannelList[1].ScaleMax, saved.DeviceUnit.CANChannelList[2].ScaleMin, saved.DeviceUnit.CANChannelList[2].ScaleMax });
            Assert.Equal(new[] { 5.0, 10.0, -10.0, -5.0 }, new[] { opened.DeviceUnit.CANChannelList[1].ScaleMin, opened.DeviceUnit.CANChannelList[1].ScaleMax, opened.DeviceUnit.CANChannelList[2].ScaleMin, opened.DeviceUnit.CANChannelList[2].ScaleMax });
            // Non-ASCII display text and nested lists inside CommandItems must survive the JSON
            // round trip.
            Assert.Equal("电压", opened.DeviceUnit.CommandItems[0].Parameter1Disp);
            Assert.Equal(new[] { "1", "2" }, opened.DeviceUnit.CommandItems[0].ElementParameterList);

            "{ not json".JsonStringToObject(out opened);
            Assert.Null(opened);
            ((string)null).JsonStringToObject(out opened);
            Assert.Null(opened);
        }

        [Fact]
        public void CommandEncodingTakesTheElementDigitAndGivesHex()
        {
            CommandChannel source = new CommandChannel { CommandParameter = "URMS", CommandEncoding = "1100" };

            // The digit at index 2 of "1100" is replaced by "3", giving "1130". 1130 = 4·256 +
            // 6·16 + 10, so the hex form is "0x046A", padded to four digits. Index -1 with "-"
            // leaves the encoding unchanged.
            CommandChannel element3 = new CommandChannel(source, 2, "3");
            Assert.Equal(new[] { "1130", "0x046A" }, new[] { element3.CommandEncoding, element3.CommandEncodingHex });
            Assert.Equal("1100", new CommandChannel(source, -1, "-").CommandEncoding);
        }

        [Fact]
        public void NoRegisteredLicenceLicensesNoAdapter()
        {
            // authFileSubFolder is static, so it is saved here and restored in finally to keep
            // other tests unaffected.
            string folder = AuthManager.authFileSubFolder;
            try
            {
                // The temp path has never been created, so loading finds no licence file and must
                // leave SerialNumbers empty.
                AuthManager.authFileSubFolder = TempFile();
                AuthManager.LoadAuthFile();
                Assert.False(AuthManager.HasAuth("120E4F"));
                Assert.Empty(AuthManager.SerialNumbers);
            }
            finally
            {
                AuthManager.authFileSubFolder = folder;
            }
        }

        [Fact]
        public void StatusTextsNameTheDeviceAndTheBaudRate()
        {
            // The invariant culture makes "83.3" use a dot regardless of the machine's settings.
            // The original culture is restored in finally.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                MainDataModel model = new MainDataModel();
                DeviceUnit unit = new DeviceUnit { DeviceType = DeviceTypes.WT1800E, ElementNum = 4, BaudeRate = 500000 };
                // After this single call the model follows the unit. The later property changes
                // show up in DeviceName and BaudeRate without calling it again.
                model.UpdateStatusBar(unit);
                // WT1800E with 4 elements is named "WT1804E", while WT5000 and WT3000E add "-7"
                // for 7 elements.
                Assert.Equal("WT1804E", model.DeviceName);
                Assert.Equal("500kbps", model.BaudeRate);

                unit.DeviceType = DeviceTypes.WT5000;
                unit.ElementNum = 7;
                unit.BaudeRate = 83333;
                Assert.Equal("WT5000-7", model.DeviceName);
                // Baud rates are scaled to kbps or Mbps: 83333 becomes "83.3kbps" and 2000000
                // becomes "2Mbps".
                Assert.Equal("83.3kbps", model.BaudeRate);
                unit.DeviceType = DeviceTypes.WT3000E;
                unit.BaudeRate = 2000000;
                Assert.Equal("WT3000-7", model.DeviceName);
                Assert.Equal("2Mbps", model.BaudeRate);
                unit.BaudeRate = 999;
                // A rate of 999 yields empty text.
                Assert.Equal("", model.BaudeRate);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
