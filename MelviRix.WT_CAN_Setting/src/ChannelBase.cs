/*
 * Describes one CAN output signal: which parameter is sent, in which message ID, at which bit
 * position, width, value type and byte order, and the linear conversion from Factor and Offset. It
 * also carries a scale range and a unit. The object is serialized through DataContract. The name,
 * unit and scale setters check or adjust what they are given before storing it, and several
 * setters raise PropertyChanged so bound views update. The copy constructor duplicates a channel
 * through those same setters, except for the scale range.
 */
using MelviRix.Device.CAN;
using MelviRix.Message;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// 通道設定
    /// </summary>
    [DataContract]
    public class ChannelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// スケール値の最小可変範囲
        /// </summary>
        private const double scaleRangeMin = -1e+30;
        /// <summary>
        /// スケール値の最大可変範囲
        /// </summary>
        private const double scaleRangeMax = 1e+30;

        private int messageID;
        private int startBit;
        private string msgName;
        private string signalName;
        // Saved and loaded as they are, so a load does not swap them against the zero range of
        // the new object. Copies set them directly for the same reason.
        [DataMember(Name = "ScaleMin")]
        protected double scaleMin;
        [DataMember(Name = "ScaleMax")]
        protected double scaleMax;
        private string _uint;
        private CANFrameFormat frameFormat;
        private int endianType;

        /// <summary>
        /// 通道類型
        /// </summary>
        [DataMember]
        public ChannelTypes ChannelType { get; set; }
        /// <summary>
        /// 二次パラメータ ⇒ 二次元パラメータがある場合必須！
        /// </summary>
        [DataMember]
        public string SecondaryParameter { get; set; }
        /// <summary>
        /// 出力アドレス
        /// </summary>
        [DataMember]
        public int MessageID
        {
            get { return messageID; }
            set 
            { 
                messageID = value;
                OnPropertyChanged("MessageID");
            }
        }
        /// <summary>
        /// 項目ID(Signal ID) ⇒ 出力項目
        /// </summary>
        [DataMember]
        public string Parameter { get; set; }
        /// <summary>
        /// 表示パラメータネム ⇒ 出力項目名
        /// </summary>
        [DataMember]
        public string DispParameterName { get; set; }
        /// <summary>
        /// メッセージ設定名 ⇒ 出力アドレス名
        /// </summary>
        [DataMember]
        public string MsgName
        {
            get { return msgName; }
            set
            {
                string strTmp = value;
                // A value is kept only when it is non-empty and passes CheckInput. A longer name
                // is cut to its first 32 characters. Null, empty or rejected input such as "1st"
                // or "a-b" keeps the current name. The change event below fires either way, so
                // listeners are notified even when nothing changed.
                if (strTmp != null && strTmp.Length > 0 && CheckInput(strTmp))
                {
                    if (strTmp.Length > 32)
                    {
                        strTmp = strTmp.Substring(0, 32);
                    }
                }
                else
                {
                    // On a new or deserialized object the current name is still null, so a
                    // rejected value leaves the name null.
                    strTmp = msgName;
                }
                msgName = strTmp;
                OnPropertyChanged("MsgName");
            }
        }
        /// <summary>
        /// シグナル设定名 ⇒ 出力項目名
        /// </summary>
        [DataMember]
        public string SingleName
        {
            get { return signalName; }
            set
            {
                string strTmp = value;
                // This applies the same rule as MsgName: an identifier-like value of up to 32
                // characters is accepted, and anything else keeps the current signal name.
                if (strTmp != null && strTmp.Length > 0 && CheckInput(strTmp))
                {
                    if (strTmp.Length > 32)
                    {
                        strTmp = strTmp.Substring(0, 32);
                    }
                }
                else
                {
                    strTmp = signalName;
                }
                signalName = strTmp;
                OnPropertyChanged("SingleName");
            }
        }
        /// <summary>
        /// 開始位置
        /// </summary>
        [DataMember]
        public int StartBit
        {
            get { return startBit; }
            set
            {
                startBit = value;
                OnPropertyChanged("StartBit");
            }
        }
        /// <summary>
        /// ビット数
        /// </summary>
        [DataMember]
        public int BitCount { get; set; }
        /// <summary>
        /// フォーマット
        /// </summary>
        [DataMember]
        public CANFrameFormat FrameFormat
        {
            get { return frameFormat; }
            set
            {
                frameFormat = value;
                OnPropertyChanged("FrameFormat");
            }
        }
        /// <summary>
        /// データタイプ
        /// </summary>
        [DataMember]
        public CANValueType ValueType { get; set; }
        /// <summary>
        /// バイトオーダー
        /// </summary>
        [DataMember]
        public int EndianType
        {
            get { return endianType; }
            set
            {
                endianType = value;
                OnPropertyChanged("EndianType");
            }
        }
        /// <summary>
        /// 換算式「ax ＋ b」、値「a」
        /// </summary>
        [DataMember]
        public double Factor { get; set; }
        /// <summary>
        /// 換算式「ax ＋ b」、値「b」
        /// </summary>
        [DataMember]
        public double Offset { get; set; }
        /// <summary>
        /// スケーリング値下限
        /// </summary>
        public double ScaleMin
        {
            get { return scaleMin; }
            set
            {
                double minValue = value;
                // Values below -1e30 are raised to -1e30 before the order check.
                if(minValue < scaleRangeMin)
                {
                    minValue = scaleRangeMin;
                }
                // The setter keeps min ≤ max by swapping. With a range of 0..10, setting ScaleMin
                // to 20 stores 10..20. On a new object, whose range is 0..0, setting ScaleMin to 5
                // gives 0..5.
                if(minValue > ScaleMax)
                {
                    double temp = ScaleMax;
                    // This goes through the ScaleMax setter, so its 1e30 cap applies. Setting
                    // ScaleMin to 5e30 on 0..10 gives 10..1e30.
                    ScaleMax = minValue;
                    minValue = temp;
                }
                scaleMin = minValue;
                OnPropertyChanged("ScaleMin");
            }
        }
        /// <summary>
        /// スケーリング値上限
        /// </summary>
        public double ScaleMax
        {
            get { return scaleMax; }
            set
            {
                double maxValue = value;
                // This mirrors ScaleMin: values above 1e30 are capped, and a value below the
                // current minimum is swapped with it. With a range of 0..10, setting ScaleMax to
                // -5 stores -5..0. Neither scale property is a DataMember, so serialization
                // bypasses these setters and uses the fields.
                if (maxValue > scaleRangeMax)
                {
                    maxValue = scaleRangeMax;
                }
                if (maxValue < ScaleMin)
                {
                    double temp = ScaleMin;
                    ScaleMin = maxValue;
                    maxValue = temp;
                }
                scaleMax = maxValue;
                OnPropertyChanged("ScaleMax");
            }
        }
        /// <summary>
        /// 単位
        /// </summary>
        [DataMember]
        public string Uint
        {
            get { return _uint; }
            set
            {
                string unit = value;
                if (unit != null && unit.Length > 0)
                {
                    // The value is cut to 32 characters before the double quotes are removed, so
                    // the stored unit can be shorter. For example, 32 characters that include two
                    // quotes leave 30. There is no character check here, and null or empty values
                    // are stored as they are.
                    if (unit.Length > 32)
                    {
                        unit = unit.Substring(0, 32);
                    }
                    // ダブルクォート削除
                    string unquotedUnit = "";
                    for(int i = 0; i < unit.Length; i++)
                    {
                        if(unit[i] != '"')
                        {
                            unquotedUnit += (unit[i].ToString());
                        }
                    }
                    unit = unquotedUnit;
                }
                _uint = unit;
                OnPropertyChanged("Uint");
            }
        }
        /// <summary>
        /// 次数
        /// </summary>
        [DataMember]
        public int Harmonic { get; set; }
        /// <summary>
        /// 高調波測定 enable
        /// </summary>
        [DataMember]
        public bool HarmonicEnable { get; set; }
        /// <summary>
        /// 二次パラメータ added 24/09/09 14:26
        /// </summary>
        [DataMember]
        public string ParameterEx { get; set; }
        /// <summary>
        /// 二次パラメータ有効 added 24/09/09 14:26
        /// </summary>
        [DataMember]
        public bool ParameterExEnable { get; set; }


        /// <summary>
        /// Only MessageID, MsgName, SingleName, StartBit, FrameFormat, EndianType, ScaleMin,
        /// ScaleMax and Uint raise this event. The auto-properties, such as Factor, Offset and
        /// BitCount, change silently.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Every field starts at its default here, so names are null and the scale range is 0..0.
        /// </summary>
        public ChannelBase()
        {
        }

        /// <summary>
        /// Copies through the property setters, so names are revalidated and units lose their
        /// quotes. A name that fails validation leaves the copy's name null. The scale range is
        /// copied as it is.
        /// </summary>
        public ChannelBase(ChannelBase channel)
        {
            ChannelType = channel.ChannelType;
            SecondaryParameter = channel.SecondaryParameter;
            MessageID = channel.MessageID;
            Parameter = channel.Parameter;
            DispParameterName = channel.DispParameterName;
            MsgName = channel.MsgName;
            SingleName = channel.SingleName;
            StartBit = channel.StartBit;
            BitCount = channel.BitCount;
            EndianType = channel.EndianType;
            ValueType = channel.ValueType;
            FrameFormat = channel.FrameFormat;
            Factor = channel.Factor;
            Offset = channel.Offset;
            scaleMin = channel.ScaleMin;
            scaleMax = channel.ScaleMax;
            Uint = channel.Uint;
            Harmonic = channel.Harmonic;
            HarmonicEnable = channel.HarmonicEnable;
            ParameterEx = channel.ParameterEx;
            ParameterExEnable = channel.ParameterExEnable;
        }

        /// <summary>
        /// 入力文字チェック
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>
        private bool CheckInput(string strIn)
        {
            // The first character must be an ASCII letter or underscore, and the rest ASCII
            // letters, digits or underscores. "_a1" passes, while "a b" and "1a" fail.
            return System.Text.RegularExpressions.Regex.IsMatch(strIn, @"^[A-Za-z_][A-Za-z0-9_]*$");
        }
    }
}
