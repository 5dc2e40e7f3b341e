/*
 * Holds one device's CAN output configuration: element and motor counts, bus settings such as
 * frame format, start address, byte order, scan interval and baud rate, the channel template
 * lists, and the generated channel list. Static helpers work on such an object.
 * GetConfigMaxCANChannelCount computes how many channels the templates would produce.
 * CheckCANChannelLimitCount computes a channel limit from the ID range and from bus throughput,
 * compares it with that count, and reports which bound applies. CheckDeletCANChannel checks
 * whether the current channel list exceeds a given limit, such as the one returned by
 * CheckCANChannelLimitCount.
 */
using MelviRix.Device.CAN;
using MelviRix.Message;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// デバイス別（WT3000E、WT5000）のデータを保存する
    /// </summary>
    public class DeviceUnit
    {
        #region 定数定義
        /// <summary>
        /// 要素設定情報開始位置
        /// </summary>
        public const int elementStart = 0;
        /// <summary>
        /// Sigma要素設定情報開始位置
        /// </summary>
        public const int sigmaStart = 7;
        /// <summary>
        /// その他設定情報開始位置
        /// </summary>
        public const int otherStart = 10;
        /// <summary>
        /// Motor設定情報開始位置
        /// </summary>
        public const int motorStart = 11;
        /// <summary>
        /// Motor設定情報終了位置
        /// </summary>
        public const int motorEnd = 15;

        public const int fixedConfigCount = 2;
        #endregion

        /// <summary>
        /// デバイス定義
        /// </summary>
        public DeviceTypes DeviceType { get; set; }
        /// <summary>
        /// 最大要素数
        /// </summary>
        public int MaxElementNum;
        /// <summary>
        /// 要素数
        /// </summary>
        public int ElementNum;
        /// <summary>
        /// 高調波測定を使用するか
        /// </summary>
        public bool HormonicIsUsed;
        /// <summary>
        /// 高調波測定の次数
        /// </summary>
        public int Hormonic;
        /// <summary>
        /// MOTOR1を使用
        /// </summary>
        public bool Motor1IsUsed;
        /// <summary>
        /// MOTOR1 項目の数
        /// </summary>
        public int Motor1Num; 
        /// <summary>
        /// MOTOR2を使用
        /// </summary>
        public bool Motor2IsUsed;
        /// <summary>
        /// MOTOR2 項目の数
        /// </summary>
        public int Motor2Num;
        /// <summary>
        /// IP アドレス
        /// </summary>
        public string DeviceIP;
        /// <summary>
        /// 通信フォーマット
        /// </summary>
        public CANFrameFormat FrameFormat;
        /// <summary>
        /// 開始アドレス
        /// </summary>
        public int StartAddress;
        /// <summary>
        /// バイトオーダー
        /// </summary>
        public int EndianType;
        /// <summary>
        /// スキャン間隔
        /// </summary>
        public int ScanInterval;
        /// <summary>
        /// ボーレート
        /// </summary>
        public double BaudeRate;

        /// <summary>
        /// 表示するボタンの数
        /// </summary>
        public int ButtonVisible;
        /// <summary>
        /// 選択しているボタンの数
        /// </summary>
        public int ButtonSelected;

        public bool HideUsedFunctionChannel;

        /// <summary>
        /// When set, CheckCANChannelLimitCount takes 4 off the ID-based limit, and
        /// CheckDeletCANChannel can leave 2 entries of CANChannelList out of its count.
        /// </summary>
        public bool AddFixedChannel;

        /// <summary>
        /// 固定データ設定情報リスト
        /// </summary>
        public List<ChannelBase> FixedConfigList;
        /// <summary>
        /// 要素データ設定情報リスト
        /// </summary>
        public List<ChannelBase> ElementConfigList;
        /// <summary>
        /// Sigma要素データ設定情報リスト
        /// </summary>
        public List<ChannelBase> SigmaConfigList;
        /// <summary>
        /// その他データ設定情報リスト
        /// </summary>
        public List<ChannelBase> OtherConfigList;
        /// <summary>
        /// Motor設定情報リスト
        /// </summary>
        public List<ChannelBase> MotorConfigList;
 
        /// <summary>
        /// パソコンにある実際送の受信ファンクションチャンネル情報リスト
        /// </summary>
        public ObservableCollection<FunctionChannel> CANChannelList;

        /// <summary>
        /// 現在設定されているコマンドのリスト
        /// </summary>
        public List<CommandParameter> CommandItems;

        public DeviceUnit()
        {
        }

        /// <summary>
        /// Only the reference of each list and collection is copied, so the copy and the source
        /// share them. A change made to a list through one of them shows in the other.
        /// </summary>
        public DeviceUnit(DeviceUnit deviceUnit)
        {
            DeviceType = deviceUnit.DeviceType;
            MaxElementNum = deviceUnit.MaxElementNum;
            ElementNum = deviceUnit.ElementNum;
            HormonicIsUsed = deviceUnit.HormonicIsUsed;
            Hormonic = deviceUnit.Hormonic;
            Motor1IsUsed = deviceUnit.Motor1IsUsed;
            Motor1Num = deviceUnit.Motor1Num;
            Motor2IsUsed = deviceUnit.Motor2IsUsed;
            Motor2Num = deviceUnit.Motor2Num;
            DeviceIP = deviceUnit.DeviceIP;
            FrameFormat = deviceUnit.FrameFormat;
            StartAddress = deviceUnit.StartAddress;
            EndianType = deviceUnit.EndianType;
            ScanInterval = deviceUnit.ScanInterval;
            BaudeRate = deviceUnit.BaudeRate;
            ButtonVisible = deviceUnit.ButtonVisible;
            ButtonSelected = deviceUnit.ButtonSelected;
            HideUsedFunctionChannel = deviceUnit.HideUsedFunctionChannel;
            AddFixedChannel = deviceUnit.AddFixedChannel;
            FixedConfigList = deviceUnit.FixedConfigList;
            ElementConfigList = deviceUnit.ElementConfigList;
            SigmaConfigList = deviceUnit.SigmaConfigList;
            OtherConfigList = deviceUnit.OtherConfigList;
            MotorConfigList = deviceUnit.MotorConfigList;
            CANChannelList = deviceUnit.CANChannelList;
            CommandItems = deviceUnit.CommandItems;
        }

        /// <summary>
        /// 設定できる CAN チャンネル数(実際生成できるCANチャンネル数)を計算する
        /// </summary>
        /// <param name="deviceUnit"></param>
        /// <returns></returns>
        public static int GetConfigMaxCANChannelCount(DeviceUnit deviceUnit)
        {
            int count = 0;

            // If any of the four template lists is null, no channels are counted and the result is
            // 0.
            if(deviceUnit != null
                && deviceUnit.ElementConfigList != null
                && deviceUnit.SigmaConfigList != null
                && deviceUnit.OtherConfigList != null
                && deviceUnit.MotorConfigList != null)
            {
                // Each element gets the full element template list, and each motor in use gets the
                // motor list once per motor item. Example: with ElementNum 3, 5 element, 2 sigma,
                // 4 other and 3 motor templates, and Motor1 used with Motor1Num 2, the total is 15
                // + 2 + 4 + 6 = 27.
                count += deviceUnit.ElementNum * deviceUnit.ElementConfigList.Count;
                // Integer division, so 3 elements count as one sigma group and 1 element counts as
                // none.
                count += deviceUnit.ElementNum / 2 * deviceUnit.SigmaConfigList.Count;
                count += deviceUnit.OtherConfigList.Count;
                count += deviceUnit.MotorConfigList.Count * (deviceUnit.Motor1IsUsed ? deviceUnit.Motor1Num : 0);
                count += deviceUnit.MotorConfigList.Count * (deviceUnit.Motor2IsUsed ? deviceUnit.Motor2Num : 0);
            }

            // WT3000E results are capped at 255 and all other device types at 300. A null
            // deviceUnit falls into the second branch with a count of 0.
            if (deviceUnit != null && deviceUnit.DeviceType == DeviceTypes.WT3000E)
            {
                if (count > 255)
                {
                    count = 255;
                }
            }
            else
            {
                if(count > 300)
                {
                    count = 300;
                }
            }

            return count;
        }

        public static CANLimitCode CheckCANChannelLimitCount(DeviceUnit deviceUnit, out int countLimit)
        {
            CANLimitCode limitCode = CANLimitCode.None;
            countLimit = 0;
            if(deviceUnit != null)
            {
                // 11bitID 或 29bitID 之节上限
                int idLimit = int.MaxValue;
                // STD frames allow 11-bit IDs and XTD frames allow 29-bit IDs. Any other format
                // leaves the bound at int.MaxValue.
                if(deviceUnit.FrameFormat == CANFrameFormat.STD)
                {
                    idLimit = 2047; // 0x7FF
                }
                else if(deviceUnit.FrameFormat == CANFrameFormat.XTD)
                {
                    idLimit = 536870911; // 0x1FFFFFFF
                }
                // Two channels are counted per ID from StartAddress up to the bound. For example,
                // STD with StartAddress 1792 gives (2047 − 1792 + 1) × 2 = 512.
                int countLimitByIdLimit = (idLimit - deviceUnit.StartAddress + 1) * 2;
                if (deviceUnit.AddFixedChannel)
                {
                    countLimitByIdLimit -= 4;
                }

                // The two steps below reduce to freq × ScanInterval. For example, BaudeRate 500000
                // and ScanInterval 100 give 5 × 2 × 50 = 500 frames.
                double freq = deviceUnit.BaudeRate / 100000;
                int frameCountInInterval = (int)(freq * (deviceUnit.ScanInterval / 50.0) * 50.0);
                // This rounds down to an even number, so 501 becomes 500.
                frameCountInInterval -= frameCountInInterval % 2;
                // Intervals below 50 halve the result. With BaudeRate 500000 and ScanInterval 20,
                // the 100 frames become 50.
                if (deviceUnit.ScanInterval < 50)
                {
                    frameCountInInterval /= 2;
                }

                // The smaller of the two bounds is the limit. It is reported in countLimit even
                // when no limit code is set.
                countLimit = Math.Min(countLimitByIdLimit, frameCountInInterval);

                if (countLimit < DeviceUnit.GetConfigMaxCANChannelCount(deviceUnit))
                {
                    // If both bounds are equal, the ID range is reported as the cause.
                    if(countLimit == countLimitByIdLimit)
                    {
                        limitCode = CANLimitCode.Standard;
                    }
                    else
                    {
                        limitCode = CANLimitCode.Transmission;
                    }
                }
            }

            return limitCode;
        }

        public static bool CheckDeletCANChannel(DeviceUnit deviceUnit, int countLimit, bool delFixedChannel = true)
        {
            bool status = false;
            if (deviceUnit != null && deviceUnit.CANChannelList != null)
            {
                // Example: 52 channels, AddFixedChannel set and a countLimit of 50 give 50 > 50,
                // which is false. With delFixedChannel false, all 52 are counted and the result is
                // true.
                status = deviceUnit.CANChannelList.Count - (delFixedChannel ? (deviceUnit.AddFixedChannel ? 2 : 0) : 0) > countLimit;
            }
            return status;
        }
    }
}
