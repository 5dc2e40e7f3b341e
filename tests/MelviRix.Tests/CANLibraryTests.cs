/*
 * Checks the CAN setting library without an adapter: the setting-file text written for messages
 * and signals, the math expressions generated for signals spanning registers, signal lookup across
 * messages, and the CRC-16 routine. Message builds an extended-frame, 64-bit message whose signals
 * carry only names. That is enough for the lookup test, while the file test adds fully filled
 * signals.
 */
using System.Globalization;
using System.IO;
using System.Text;
using MelviRix.Device.CAN;
using MiniOS7_Utitlity_UDP;
using Xunit;

namespace MelviRix.Tests
{
    public class CANLibraryTests
    {
        private static CANMessageSetting Message(string name, int id, params string[] signals)
        {
            CANMessageSetting message = new CANMessageSetting { MessageName = name, MessageID = id, FrameFormat = CANFrameFormat.XTD, MessageBitSize = 64 };
            foreach (string signal in signals)
            {
                message.AddSignal(new CANSignalSetting { SignalName = signal });
            }
            return message;
        }

        [Fact]
        public void SettingFileHasHeaderThenOneLinePerSignalInFieldOrder()
        {
            CANAdapterSetting setting = new CANAdapterSetting();
            // The file is expected to show 500000, so the fraction is dropped rather than rounded
            // up to 500001.
            setting.CommSetting.BaudeRate = 500000.9;
            CANMessageSetting message = Message("MSG_01", 256);
            message.AddSignal(new CANSignalSetting { SignalName = "Angle", StartBit = 8, BitSize = 16, ValueType = CANValueType.Signed, EndianType = CANEndianType.Big, Factor = 2, Offset = -1, Unit = "°", Maximum = 180, Minimum = -180 });
            message.AddSignal(new CANSignalSetting { SignalName = "Power", StartBit = 32, BitSize = 32, ValueType = CANValueType.Float, Unit = "W", Maximum = 10, Minimum = 0 });
            setting.AddMessage(message);
            string path = Path.GetTempFileName();

            Assert.True(new CANSettingFileWriter().Write(setting, path));

            // Each signal line starts with its 1-based position among all signals (Angle 1, Power
            // 2) and then the message ID 256. Power's unset endian type, factor and offset appear
            // as 0.
            Assert.Equal(new[]
            {
                "canbus setting file", "1", "500000", "2",
                "1,256,1,8,8,16,1,1,2,-1,MSG_01,Angle,^,180,-180",
                "2,256,1,8,32,32,2,0,0,0,MSG_01,Power,,10,0",
            }, File.ReadAllLines(path));
            // A null setting yields false rather than an exception.
            Assert.False(new CANSettingFileWriter().Write(null, path));

            // A decimal comma in the user's locale does not split the fields.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes 0.25 as 0,25, but the expected line keeps dots, so numbers must be
                // formatted independently of the culture or a comma would add fields.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                message.AddSignal(new CANSignalSetting { SignalName = "Ratio", BitSize = 8, Factor = 0.25, Offset = 0.5, Maximum = 1.5, Minimum = 0 });
                Assert.True(new CANSettingFileWriter().Write(setting, path));
                // Four header lines plus the Angle and Power lines fill indexes 0 to 5, so the new
                // third signal is at index 6.
                Assert.Equal("3,256,1,8,0,8,0,0,0.25,0.5,MSG_01,Ratio,,1.5,0", File.ReadAllLines(path)[6]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MathExpressionsCutTheSignalOutOfOneTwoOrThreeRegisters()
        {
            // MathConstants is static and shared, so it is cleared first; the K names below are
            // expected only from an empty table and these three calls in this order.
            CANMathExpressionGenerator.MathConstants.Clear();

            // The first call uses only RC2, the second uses RC1 and RC2, and the third uses RC1 to
            // RC3: the one-, two- and three-register cases of the test name.
            Assert.Equal("K11*(RC2/(K2**(K1*K8+K3)).MOD.(K2**(K1*K8+K2)))+K1",
                         CANMathExpressionGenerator.Generate(5, 2, 3, 10, 0.5, 1));
            Assert.Equal("K11*(RC1.MOD.(K2**(K10*K8+K4))*(K2**(K1*K8+K4))+RC2/(K2**(K2*K8+K4)).MOD.(K2**(K1*K8+K4)))+K12",
                         CANMathExpressionGenerator.Generate(3, 2, 4, 16, 0.5, -3));
            Assert.Equal("K2*(RC1.MOD.(K2**(K2*K8+K10))*(K2**(K6*K8+K10))+RC2*(K2**(K2*K8+K10))+RC3/(K2**(K2*K8+K10)).MOD.(K2**(K2*K8+K10)))+K10",
                         CANMathExpressionGenerator.Generate(0, 8, 16, 64, 2, 0));
        }

        [Fact]
        public void SignalsAreFoundAcrossMessagesByIndexAndByName()
        {
            CANAdapterSetting setting = new CANAdapterSetting();
            setting.AddMessage(Message("A", 1, "a0", "a1", "a2"));
            setting.AddMessage(Message("B", 2, "b0", "b1"));

            // Indexes run on across messages: A's signals are 0 to 2 and B's are 3 and 4, so 5 is
            // past the end and gives null.
            Assert.Equal(5, setting.GetSignalNum());
            Assert.Equal("a2", setting.GetSignal(2).SignalName);
            Assert.Equal("b1", setting.GetSignal(4).SignalName);
            Assert.Null(setting.GetSignal(5));
            // A name is looked up only inside its own message, so message B does not find a0.
            Assert.Equal("b0", setting.GetMessage(1).GetSignal("b0").SignalName);
            Assert.Null(setting.GetMessage(1).GetSignal("a0"));
        }

        [Fact]
        public void Crc16OfTheCheckStringIs31C3()
        {
            // 0x31C3 is the CRC-16/XMODEM check value for the ASCII string 123456789.
            Assert.Equal(0x31C3, new Crc16().ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
