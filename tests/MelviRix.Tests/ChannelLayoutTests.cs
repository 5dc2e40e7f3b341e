/*
 * Checks how CANChannelSelectPanelDataModel.Setup lays out a DeviceUnit's CAN channel list and
 * which free function channels it offers, and how DeviceUnit's static checks cap the channel
 * count. Channel and Items build plain 32-bit float channels. Unit builds a two-element device
 * with a five-channel list whose IDs, start bits, numbers and message names Setup is expected to
 * rewrite. Setup's results are read back from the unit itself.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelviRix.Device.CAN;
using MelviRix.WT_CAN_Setting;
using Xunit;

namespace MelviRix.Tests
{
    public class ChannelLayoutTests
    {
        /// <summary>
        /// The parameter is reused as the display and signal name, so channels built here differ
        /// only by type, parameter and element.
        /// </summary>
        private static ChannelBase Channel(ChannelTypes type, string parameter, string secondaryParameter = null)
        {
            return new ChannelBase { ChannelType = type, Parameter = parameter, DispParameterName = parameter, SecondaryParameter = secondaryParameter, MsgName = "MSG_" + parameter, SingleName = parameter, BitCount = 32, ValueType = CANValueType.Float };
        }

        private static List<ChannelBase> Items(int count)
        {
            // Gives element channels X0, X1 and so on, for cases where only the number of
            // configured functions matters.
            return Enumerable.Range(0, count).Select(i => Channel(ChannelTypes.Element, "X" + i)).ToList();
        }

        /// <summary>
        /// Two elements, Sigma A, Other and Motor 1 shown and selected; fixed channels, then U and
        /// I of element 1 and U of element 2 on the CAN list.
        /// </summary>
        private static DeviceUnit Unit(double baudRate, int scanInterval)
        {
            DeviceUnit unit = new DeviceUnit
            {
                DeviceType = DeviceTypes.WT1800E, ElementNum = 2, StartAddress = 0x100, EndianType = 0, FrameFormat = CANFrameFormat.STD,
                BaudeRate = baudRate, ScanInterval = scanInterval, AddFixedChannel = true, HideUsedFunctionChannel = true,
                ButtonVisible = 0x3 | 0x80 | 0x400 | 0x800, ButtonSelected = 0x3 | 0x80 | 0x400 | 0x800,
                FixedConfigList = new List<ChannelBase> { Channel(ChannelTypes.Fixed, "COMMAND"), Channel(ChannelTypes.Fixed, "RESULT") },
                ElementConfigList = new List<ChannelBase> { Channel(ChannelTypes.Element, "U"), Channel(ChannelTypes.Element, "I"), Channel(ChannelTypes.Element, "P") },
                SigmaConfigList = new List<ChannelBase> { Channel(ChannelTypes.Sigma, "PSum") },
                OtherConfigList = new List<ChannelBase> { Channel(ChannelTypes.Other, "F") },
                MotorConfigList = new List<ChannelBase> { Channel(ChannelTypes.Motor, "Speed") },
            };
            // The harmonic channel UK is offered only once HormonicIsUsed is set, as the second
            // half of the first test shows.
            ChannelBase harmonic = Channel(ChannelTypes.Element, "UK");
            harmonic.HarmonicEnable = true;
            harmonic.Harmonic = 3;
            unit.ElementConfigList.Add(harmonic);
            // The saved list: its MSG_ names are replaced by Setup, which also fills in the IDs,
            // start bits and numbers.
            unit.CANChannelList = new ObservableCollection<FunctionChannel>(new[]
            {
                Channel(ChannelTypes.Fixed, "COMMAND"), Channel(ChannelTypes.Fixed, "RESULT"),
                Channel(ChannelTypes.Element, "U", "1"), Channel(ChannelTypes.Element, "I", "1"), Channel(ChannelTypes.Element, "U", "2"),
            }.Select(channel => new FunctionChannel(channel)));
            return unit;
        }

        [Fact]
        public void SetupNumbersTheChannelsAndListsTheFreeFunctionsPerGroup()
        {
            DeviceUnit unit = Unit(500000, 100);
            CANChannelSelectPanelDataModel model = new CANChannelSelectPanelDataModel();
            model.Setup(unit);

            Assert.Equal(new[] { 256, 257, 258, 258, 259 }, unit.CANChannelList.Select(c => c.MessageID));
            Assert.Equal(new[] { 24, 24, 24, 56, 24 }, unit.CANChannelList.Select(c => c.StartBit));
            // Only the three non-fixed channels get a number, and their message name becomes MSG_
            // plus the decimal ID.
            Assert.Equal(new[] { "1", "2", "3" }, unit.CANChannelList.Skip(2).Select(c => c.No));
            Assert.Equal(new[] { "MSG_258", "MSG_258", "MSG_259" }, unit.CANChannelList.Skip(2).Select(c => c.MsgName));

            Assert.Equal(new[] { "I", "P", "PSum", "F", "Speed" }, model.FunctionChannelListView.Select(c => c.Parameter));
            Assert.Equal(new[] { "Element2", "Element1\nElement2", "SigmaA", "Other", "Motor1" },
                         model.FunctionChannelListView.Select(c => ((FunctionChannel)c).DispToolTip));

            // Showing used channels and turning harmonics on brings U back and adds UK with its
            // harmonic order 3.
            model.DispUsedFunctionChannel = true;
            unit.HormonicIsUsed = true;
            model.Setup(unit);
            Assert.Contains(model.FunctionChannelListView, c => c.Parameter == "U");
            Assert.Contains(model.FunctionChannelListView, c => c.Parameter == "UK" && c.Harmonic == 3);
        }

        [Fact]
        public void SetupTrimsTheChannelsPastTheLimitAndKeepsTheFixedOnes()
        {
            DeviceUnit unit = Unit(100000, 2);
            new CANChannelSelectPanelDataModel().Setup(unit);

            Assert.Equal(new[] { "COMMAND", "RESULT", "U" }, unit.CANChannelList.Select(c => c.Parameter));
        }

        [Fact]
        public void ChannelLimitsFollowTheIdentifierRangeAndTheTransmissionCapacity()
        {
            DeviceUnit unit = new DeviceUnit
            {
                DeviceType = DeviceTypes.WT5000, ElementNum = 4, Motor1IsUsed = true, Motor1Num = 2,
                ElementConfigList = Items(10), SigmaConfigList = Items(3), OtherConfigList = Items(5), MotorConfigList = Items(4),
                FrameFormat = CANFrameFormat.STD, StartAddress = 1792, AddFixedChannel = true, BaudeRate = 500000, ScanInterval = 100,
            };
            // The configurable maximum of 59 stays under the 500 that the transmission check
            // allows at 500000 baud and interval 100, so no limit applies.
            Assert.Equal(59, DeviceUnit.GetConfigMaxCANChannelCount(unit));

            int countLimit;
            Assert.Equal(CANLimitCode.None, DeviceUnit.CheckCANChannelLimitCount(unit, out countLimit));
            Assert.Equal(500, countLimit);
            // Interval 20 lowers the transmission limit to 50, which is under the 59 configured,
            // so Transmission is reported.
            unit.ScanInterval = 20;
            Assert.Equal(CANLimitCode.Transmission, DeviceUnit.CheckCANChannelLimitCount(unit, out countLimit));
            Assert.Equal(50, countLimit);
            // Starting at 2021 is expected to hit the standard identifier range, since 11-bit
            // identifiers end at 2047; countLimit still reports 50.
            unit.StartAddress = 2021;
            Assert.Equal(CANLimitCode.Standard, DeviceUnit.CheckCANChannelLimitCount(unit, out countLimit));
            Assert.Equal(50, countLimit);
            // Extended frames lift the identifier limit and interval 100 restores the transmission
            // room, so no limit remains.
            unit.FrameFormat = CANFrameFormat.XTD;
            unit.ScanInterval = 100;
            Assert.Equal(CANLimitCode.None, DeviceUnit.CheckCANChannelLimitCount(unit, out countLimit));

            // With seven elements of 40 functions, the maximum is capped at 300 for the WT5000 and
            // at 255 for the WT3000E, so the cap depends on the device type.
            unit.ElementNum = 7;
            unit.ElementConfigList = Items(40);
            Assert.Equal(300, DeviceUnit.GetConfigMaxCANChannelCount(unit));
            unit.DeviceType = DeviceTypes.WT3000E;
            Assert.Equal(255, DeviceUnit.GetConfigMaxCANChannelCount(unit));

            // Before a channel list is assigned the check refuses. With five channels it refuses 3
            // but accepts 2, and with false as the third argument it accepts 4.
            Assert.False(DeviceUnit.CheckDeletCANChannel(unit, 3));
            unit.CANChannelList = new ObservableCollection<FunctionChannel>(Items(5).Select(c => new FunctionChannel(c)));
            Assert.False(DeviceUnit.CheckDeletCANChannel(unit, 3));
            Assert.True(DeviceUnit.CheckDeletCANChannel(unit, 2));
            Assert.True(DeviceUnit.CheckDeletCANChannel(unit, 4, false));
        }
    }
}
