/*
 * Builds a text formula that cuts a bit field out of consecutive 32-bit channels named RC1, RC2
 * and so on, then scales it by a factor and offset. Powers of two are written through constant
 * names K1..K10. The factor and offset are stored in a static dictionary that is never cleared
 * here, so constant names depend on every earlier call in the process.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelviRix.Device.CAN
{
    public class CANMathExpressionGenerator
    {
        private const int ByteSize = 8;
        private const int CommChannelLength = 4;
        private const int CommBitsLength = 32;

        /// <summary>
        /// The first new value seeds keys 1..10 with 1..9 and 0, so K10 holds 0. The power
        /// expressions depend on that seeding.
        /// </summary>
        public static Dictionary<int, double> MathConstants = new Dictionary<int, double>();

        /// <summary>
        /// Bit positions count from the top of each channel. For startByte 5, startBit 2, bitCount
        /// 10: channel index 1, shifted bit 2+1*8 = 10, end bit 19, so the result is
        /// RC2/(K2**(K1*K8+K4)).MOD.(K2**(K1*K8+K2)), that is, divide by 2^12 and keep 10 bits.
        /// byteCount is not read.
        /// </summary>
        public static string Generate(int startByte, int byteCount, int startBit, int bitCount, double factor, double offset)
        {
            string mathExpression = string.Empty;

            int startChannelIndex = startByte / CommChannelLength;
            // Moves the start byte's offset within its 4-byte channel into the bit position, so
            // any start byte maps to a channel and a bit from 0 to 31.
            int startShiftedBit = startBit + (startByte % CommChannelLength) * ByteSize;
            int startOriginalChannelIndex = (startShiftedBit / CommBitsLength) + startChannelIndex;
            int startOriginalChannelBit = startShiftedBit % CommBitsLength;

            int endShiftedBit = startShiftedBit + bitCount - 1;
            int endOriginalChannelIndex = (endShiftedBit / CommBitsLength) + startChannelIndex;
            int endOriginalChannelBit = endShiftedBit % CommBitsLength;


            // Divides by 2^(31 - end bit) to bring the field's last bit to the bottom, then keeps
            // bitCount bits. Only one of the three span cases can match.
            if (startOriginalChannelIndex == endOriginalChannelIndex)
            {
                mathExpression = GetCommChannel(startOriginalChannelIndex) +
                    "/" + GeneratePowerStatement(CommBitsLength - endOriginalChannelBit - 1) +
                    GenerateMODStatement(GeneratePowerStatement(bitCount));
            }

            // Across two channels, the first channel's low (32 - start bit) bits move up by
            // rightShift, then the second channel's top rightShift bits are added. Start bit 28
            // with 8 bits gives leftShift 4 and rightShift 4.
            if (endOriginalChannelIndex - startOriginalChannelIndex == 1)
            {
                int leftShift = CommBitsLength - startOriginalChannelBit;
                int rightShift = endOriginalChannelBit + 1;

                mathExpression = GetCommChannel(startOriginalChannelIndex) +
                                 GenerateMODStatement(GeneratePowerStatement(leftShift)) +
                                 "*" + GeneratePowerStatement(rightShift) +
                                 "+" + GetCommChannel(endOriginalChannelIndex) +
                                 "/" + GeneratePowerStatement(CommBitsLength - endOriginalChannelBit - 1) +
                                 GenerateMODStatement(GeneratePowerStatement(rightShift));
            }

            // Across three channels, the middle channel's 32 bits sit between the other two, so
            // the first channel's part moves up by rightShift + 32.
            if (endOriginalChannelIndex - startOriginalChannelIndex == 2)
            {
                int middleChannelIndex = startOriginalChannelIndex + 1;
                int leftShift = CommBitsLength - startOriginalChannelBit;
                int rightShift = endOriginalChannelBit + 1;

                mathExpression = GetCommChannel(startOriginalChannelIndex) +
                                 GenerateMODStatement(GeneratePowerStatement(leftShift)) +
                                 "*" + GeneratePowerStatement(rightShift + CommBitsLength) +
                                 "+" + GetCommChannel(middleChannelIndex) + "*" + GeneratePowerStatement(rightShift) +
                                 "+" + GetCommChannel(endOriginalChannelIndex) +
                                 "/" + GeneratePowerStatement(CommBitsLength - endOriginalChannelBit - 1) +
                                 GenerateMODStatement(GeneratePowerStatement(rightShift));
            }

            return GetMathConst(factor) + "*(" + mathExpression + ")+" + GetMathConst(offset);
        }

        /// <summary>
        /// Writes the exponent as bytes*8+remainder using constant names: 12 gives
        /// (K2**(K1*K8+K4)). A zero part uses K10, which holds 0 once seeded.
        /// </summary>
        private static string GeneratePowerStatement(int bitCount)
        {
            int byteCount = bitCount / ByteSize;
            int remainderValue = bitCount % ByteSize;
            string byteConstName = byteCount == 0 ? "K10" : "K" + byteCount.ToString();
            string remainderConstName = remainderValue == 0 ? "K10" : "K" + remainderValue.ToString();
            string powerConstName = "(" + byteConstName + "*K8+" + remainderConstName + ")";

            return "(K2**" + powerConstName + ")";
        }

        private static string GenerateMODStatement(string value)
        {
            return ".MOD." + value;
        }

        private static string GetCommChannel(int channelIndex)
        {
            // Channel indexes are zero-based, so index 0 becomes RC1.
            return "RC" + (channelIndex + 1).ToString();
        }

        /// <summary>
        /// Values match by exact double equality. The first new value seeds keys 1..10, then each
        /// new value takes the next key. Keys above 100 become W names: 101 gives W1, 150 gives
        /// W50, 201 gives W101.
        /// </summary>
        private static string GetMathConst(double value)
        {
            string mathConst = string.Empty;
            int keyInDic = 0;

            if (MathConstants.ContainsValue(value))
            {
                keyInDic = MathConstants.Where(p => p.Value == value).Select(p => p.Key).FirstOrDefault();
            }
            else
            {
                if (MathConstants.Count == 0)
                {
                    for (int i = 0; i < 10; i++)
                        MathConstants.Add(i + 1, (i + 1) % 10);
                }
                keyInDic = MathConstants.Last().Key + 1;
                MathConstants.Add(keyInDic, value);
            }

            if (keyInDic > 100)
            {
                mathConst = "W" + (keyInDic - 100);
            }
            else
                mathConst = "K" + keyInDic;
            return mathConst;
        }
    }
}
