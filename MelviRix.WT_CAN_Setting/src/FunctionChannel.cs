/*
 * A serializable channel setting that extends ChannelBase with a display number and a tooltip.
 * Both constructors copy every setting of an existing ChannelBase into the new object. The first
 * builds the tooltip from the channel type and its secondary parameter, and the second takes the
 * tooltip from the caller. Only No and DispToolTip are marked as data members here.
 */
using System;
using System.Runtime.Serialization;


namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// 功能通道设置데이터类
    /// </summary>
    [ DataContract]

    public class FunctionChannel : ChannelBase
    {
        /// <summary>
        /// 变量No.取得设置
        /// </summary>
        private String no;
        /// <summary>
        /// Setting No raises a change notification so bound views refresh.
        /// </summary>
        [DataMember]
        public String No
        {
            get { return no; }
            set
            {
                no = value;
                OnPropertyChanged("No");
            }
        }

        [DataMember]
        public String DispToolTip { get; set; }

        public FunctionChannel(ChannelBase channel)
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
            // The range limits are written to the scaleMin and scaleMax fields directly, not
            // through the ScaleMin and ScaleMax properties read on the right.
            scaleMin = channel.ScaleMin;
            scaleMax = channel.ScaleMax;
            Uint = channel.Uint;
            Harmonic = channel.Harmonic;
            HarmonicEnable = channel.HarmonicEnable;
            ParameterEx = channel.ParameterEx;
            ParameterExEnable = channel.ParameterExEnable;
            String toolTip = "";
            // Element and Motor channels append the whole secondary parameter to the type name,
            // and Other uses the type name alone. Any type not listed leaves the tooltip empty.
            switch (channel.ChannelType)
            {
                case ChannelTypes.Element:
                    toolTip = channel.ChannelType.ToString() + channel.SecondaryParameter;
                    break;
                case ChannelTypes.Sigma:
                    // Sigma uses only the fifth character of the secondary parameter, so that
                    // string must have at least five characters or Substring throws
                    // ArgumentOutOfRangeException. A parameter of abcde gives the tooltip Sigmae.
                    toolTip = channel.ChannelType.ToString() + channel.SecondaryParameter.Substring(4, 1);
                    break;
                case ChannelTypes.Other:
                    toolTip = channel.ChannelType.ToString();
                    break;
                case ChannelTypes.Motor:
                    toolTip = channel.ChannelType.ToString() + channel.SecondaryParameter;
                    break;
            }
            DispToolTip = toolTip;
        }

        /// <summary>
        /// Copies the same settings as the first constructor but uses the given tooltip as is,
        /// skipping the type-based rules.
        /// </summary>
        public FunctionChannel(ChannelBase channel, String toolTip)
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
            DispToolTip = toolTip;
        }
    }
}
