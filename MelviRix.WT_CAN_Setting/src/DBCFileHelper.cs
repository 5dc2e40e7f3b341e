/*
 * Turns a list of CAN channel settings into the text of a DBC file and writes it to disk.
 * WriteDBCFile asks GenerateDBCContent for three builders: a fixed header, the message and signal
 * definitions, and the float and double value-type lines. It joins them in that order and saves
 * the result with the system default ANSI encoding. A null channel list writes nothing and returns
 * false, and any write error is swallowed and also returns false.
 */
using MelviRix.Device.CAN;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// DBC文件处理函数
    /// </summary>
    public class DBCFileHelper
    {
        /// <summary>
        /// 写入配置信息到DBC文件
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="channelList">配置信息</param>
        /// <param name="addFixedChannel">CAN变送输出内容</param>
        /// <returns>是否写入成功</returns>
        public static bool WriteDBCFile(String path, ObservableCollection<FunctionChannel> channelList, Boolean addFixedChannel)
        {
            Boolean ret = false;
            // A null list skips all file work, so any existing file at path is left untouched.
            if (channelList != null)
            {
                StringBuilder strFront;
                StringBuilder StrBO;
                StringBuilder StrSIG;
                GenerateDBCContent(channelList, addFixedChannel, out strFront, out StrBO, out StrSIG);
                StreamWriter SW = null;
                try
                {
                    // Passing false overwrites an existing file instead of appending to it.
                    SW = new StreamWriter(path, false, Encoding.Default);
                    SW.Write(strFront.Append(StrBO).Append("\r\n\r\n\r\n").Append(StrSIG).Append("\r\n"));
                    // Flushed before success is set, so a full disk gives false.
                    SW.Flush();
                    ret = true;
                }
                catch (Exception)
                {
                }
                finally
                {
                    try
                    {
                        // If the StreamWriter constructor threw, SW is null here. The resulting
                        // exception is caught by the inner handler. Close releases the file even
                        // when its own flush fails.
                        SW.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 产生DBC内容
        /// </summary>
        /// <param name="channelList">配置信息</param>
        /// <param name="addFixedChannel">CAN变送输出内容</param>
        /// <param name="strFront">输出DBC头部内容</param>
        /// <param name="strBO">输出DBC内部内容</param>
        /// <param name="strSIG">输出DBC尾部内容</param>
        private static void GenerateDBCContent(ObservableCollection<FunctionChannel> channelList, Boolean addFixedChannel, out StringBuilder strFront, out StringBuilder strBO, out StringBuilder strSIG)
        {
            // These two node names appear in the BU_ node list and as the sender or receiver of
            // every message and signal written below.
            String strHost = "WTCANHost";
            String strAdapter = "WTCANAdapter";
            strFront = new StringBuilder();
            strBO = new StringBuilder();
            strSIG = new StringBuilder();

            strFront.Append("VERSION \"\"\r\n\r\n\r\n");
            // Fixed preamble: the NS_ list of new-symbol keywords, followed by an empty BS_
            // bit-timing section.
            strFront.Append("NS_ : \r\n\tNS_DESC_\r\n\tCM_\r\n\tBA_DEF_\r\n\tBA_\r\n\tVAL_\r\n\tCAT_DEF_\r\n\tCAT_\r\n\tFILTER\r\n\tBA_DEF_DEF_\r\n\tEV_DATA_\r\n\tENVVAR_DATA_\r\n\tSGTYPE_\r\n\tSGTYPE_VAL_\r\n\tBA_DEF_SGTYPE_\r\n\tBA_SGTYPE_\r\n\tSIG_TYPE_REF_\r\n\tVAL_TABLE_\r\n\tSIG_GROUP_\r\n\tSIG_VALTYPE_\r\n\tSIGTYPE_VALTYPE_\r\n\tBO_TX_BU_\r\n\tBA_DEF_REL_\r\n\tBA_REL_\r\n\tBA_DEF_DEF_REL_\r\n\tBU_SG_REL_\r\n\tBU_EV_REL_\r\n\tBU_BO_REL_\r\n\tSG_MUL_VAL_\r\n\r\nBS_:\r\n\r\n");
            strFront.Append("BU_: " + strHost + " " + strAdapter + " \r\n\r\n");

            // 构建DBCBO内容
            for (int i = 0; i < channelList.Count; i++)
            {
                // 设置MessageIDコード
                long messageID = channelList[i].MessageID;
                // Extended frames are marked by setting bit 31 of the ID, as the DBC format
                // expects. For example, 0x18FF0000 becomes 0x98FF0000, which is written in decimal
                // as 2566848512.
                if (channelList[i].FrameFormat == CANFrameFormat.XTD)
                {
                    messageID += 0x80000000;
                }

                // 设置起始位
                int startBit = channelList[i].StartBit;
                // When EndianType is 0, the stored start bit is shifted down by 17 before writing,
                // so a stored 24 is written as 7. Other endian values are written unchanged.
                if (channelList[i].EndianType == 0)
                {
                    startBit = startBit - 17;
                }

                // 设置ValueTypeコード
                String strValueType = "-";
                // Only Unsigned gets "+". Every other value type, including Float and Double, is
                // written as signed.
                if (channelList[i].ValueType == CANValueType.Unsigned)
                {
                    strValueType = "+";
                }

                // 设置发送和接收
                String strTx;
                String strRx;
                // With addFixedChannel set, the first channel in the list is sent by the host node
                // and received by the adapter. Every other channel goes the other way.
                if (addFixedChannel && (i == 0))
                {
                    strTx = strHost;
                    strRx = strAdapter;
                }
                else
                {
                    strTx = strAdapter;
                    strRx = strHost;
                }

                // 生成DBC文件内容
                if ((i == 0) || (channelList[i - 1].MessageID !=channelList[i].MessageID))
                {
                    strBO.Append("\r\nBO_ " + messageID + " " + channelList[i].MsgName + ": 8 " + strTx + "\r\n");
                }
                // Signal line layout: name : startBit|length@byteOrder sign (factor,offset)
                // [min|max] "unit" receiver. The Uint value fills the quoted unit field.
                strBO.Append(" SG_ " + channelList[i].SingleName + " : " + startBit + "|" + channelList[i].BitCount + "@");
                strBO.Append(channelList[i].EndianType + strValueType + " (" + channelList[i].Factor + "," + channelList[i].Offset + ") [");
                strBO.Append(channelList[i].ScaleMin + "|" + channelList[i].ScaleMax + "] \"" + channelList[i].Uint + "\" " + strRx + "\r\n");

                // 生成DBCSIG内容
                switch (channelList[i].ValueType)
                {
                    // Float and double signals also need a SIG_VALTYPE_ entry, 1 for float and 2
                    // for double, keyed by the same adjusted message ID. Other types add nothing.
                    case CANValueType.Float:
                        strSIG.Append("SIG_VALTYPE_ " + messageID + " " + channelList[i].SingleName + " : 1;\r\n");
                        break;

                    case CANValueType.Double:
                        strSIG.Append("SIG_VALTYPE_ " + messageID + " " + channelList[i].SingleName + " : 2;\r\n");
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
