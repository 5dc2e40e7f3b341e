/*
 * Configures CAN adapters over UDP through one static MiniOS7API instance shared by every
 * configurator. Each constructor sets that instance's timeout to 500 ms and initializes it with
 * the configurator's own UdpClient. A caller searches by broadcast, connects to an address, then
 * erases the disk, uploads a settings file or reads the serial number, and finally disconnects,
 * which also closes the socket. SetCommAddress runs its own connect and disconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using MiniOS7_Utitlity_UDP;
using MelviRix.Log;

namespace MelviRix.Device.CAN
{
    public class CANAdapterConfigurator
    {
        //StaticMiniOS7-API for UDP
        static private MiniOS7API config = null;
        /// <summary>
        /// Created once per instance and closed by Disconnect; after that the instance has no open
        /// socket, so a new configurator is needed for further work.
        /// </summary>
        private UdpClient udpClient = null;

        static CANAdapterConfigurator()
        {
            //UDP MiniOS7 application
            config = new MiniOS7API();
        }

        public CANAdapterConfigurator()
        {
            udpClient = new UdpClient();
            //Deafult timeout = 500ms
            config.Timeout = 500;
            config.Init(udpClient);
        }      

        /// <summary>
        /// Each broadcast reply becomes one setting with the default 1000000 bit rate. A null reply
        /// list gives an empty list rather than null.
        /// </summary>
        public void SearchAdapter(out List<CANAdapterCommSetting> adapters)
        {
            adapters = new List<CANAdapterCommSetting>();

            List<NetInfo> cards = config.Broadcast();
            if (cards != null)
            {
                foreach (NetInfo card in cards)
                {
                    adapters.Add(new CANAdapterCommSetting { IP = card.ip,
                                                            SubnetMask = card.mask,
                                                            GateWay = card.gate,
                                                            Alias=card.alias,
                                                            MacAddress=card.mac});
                }
            }
        }

        public void Connect(string ip)
        {
            config.Connect(ip);
        }

        public void Disconnect()
        {
            config.Disconnect();
            udpClient.Close(); 
        }

        public void EraseDisk()
        {
            if (config != null)
            {
                config.EraseDisk();
            }
        }

        /// <summary>
        /// Connects to the adapter's current address before writing the new address, mask and
        /// gateway, then resets the adapter. It waits 500 ms after the reset before Disconnect
        /// closes this instance's socket.
        /// </summary>
        public void SetCommAddress(string oldIPAddress, string IPAddress, string subnetMask, string gateway)
        {
            if (config != null)
            {
                config.Connect(oldIPAddress);
                config.SetIP(IPAddress);
                config.SetMask(subnetMask);
                config.SetGateway(gateway);
                config.Reset();
                Thread.Sleep(500);
                Disconnect();
            }
        }

        /// <summary>
        /// Checks the adapter's free space before uploading, so an oversized file gives
        /// NotEnoughSpace without any transfer. A missing path skips all work and returns None.
        /// </summary>
        public CANErrorCode WriteFile(string path)
        {
            CANErrorCode resCode = CANErrorCode.None;
            long fileSize = 0;
            if (File.Exists(path))
            {
                try
                {
                    FileInfo file = new FileInfo(path);
                    fileSize = file.Length;
                    FileListInfo listInfo = config.GetFreeSize();
                    if (fileSize <= listInfo.FreeSize)
                    {
                        string result = config.UpLoadFile(path);
                        // The upload text is matched case-sensitively. "finish" means success;
                        // otherwise "error", "Port", "Timeout" and "Cancelled" are tried in that
                        // order, and the first match sets the code.
                        if (!result.Contains("finish"))
                        {
                            if (result.Contains("error"))
                            {
                                resCode = CANErrorCode.UploadFileError;
                            }
                            else if (result.Contains("Port"))
                            {
                                resCode = CANErrorCode.PortNotOpen;
                            }
                            else if (result.Contains("Timeout"))
                            {
                                resCode = CANErrorCode.UploadTimeOut;
                            }
                            else if (result.Contains("Cancelled"))
                            {
                                resCode = CANErrorCode.UploadCancelled;
                            }
                        }
                    }
                    else
                    {
                        resCode = CANErrorCode.NotEnoughSpace;
                    }
                }
                catch (Exception exception)
                {
                    // An exception from the size query or the upload becomes CommError and is
                    // logged instead of thrown.
                    resCode = CANErrorCode.CommError;
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error, string.Format("Error happened in CANAdapterConfigurator.WriteFile(). Detail:{0}", exception.Message));  
                }
            }

            return resCode;
        }

        /// <summary>
        /// Sends the "ver" command and looks for a line containing "Serial number" after the first
        /// reply line. The text from two characters past its '=' is read as space-separated hex
        /// bytes. It succeeds only when exactly 8 bytes are found and they give a 6-character
        /// serial.
        /// </summary>
        public bool ReadHardwareSerialNo(out string serialNo)
        {
            bool readOK = false;
            serialNo = "";
            string msg = "ver";
            string strResult = config.SendCommand(msg);
            if (strResult.Length > 0)
            {
                string[] resultLines = strResult.Split(new string[] { "\r\n", "\n\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (resultLines.Length > 1)
                {
                    string snString = "";
                    // Starts at 1, so the first reply line is never searched; if several lines
                    // match, the last one wins.
                    for (int i = 1; i < resultLines.Length; i++)
                    {
                        if (resultLines[i].IndexOf("Serial number") != -1)
                            snString = resultLines[i].Substring(resultLines[i].IndexOf("=") + 2, resultLines[i].Length - resultLines[i].IndexOf("=") - 2);
                    }

                    if (snString.Length > 0)
                    {
                        string[] snParts = snString.Split(new char[] { ' ' });
                        byte[] serialNoBytes = new byte[snParts.Length];
                        for (int i = 0; i < snParts.Length; i++)
                            serialNoBytes[i] = (byte)Convert.ToInt32(snParts[i], 16);

                        if (serialNoBytes.Length == 8)
                        {
                            serialNo = MakeSerialNo(serialNoBytes);
                            readOK = (serialNo.Length == 6);
                        }
                    }
                }
            }

            return readOK;
        }

        /// <summary>
        /// Folds 8 bytes into three sums, each wrapping modulo 256 through the byte cast. Their six
        /// hex digits are then interleaved. Input of any other length gives "".
        /// </summary>
        private static string MakeSerialNo(Byte[] hardwareSerialNo)
        {
            string serialNo = "";



            if (hardwareSerialNo.Length == 8)
            {
                // For bytes 1..8: B = 1+4*2+7*3 = 30 (1E), A = 2+5*2+8*3 = 36 (24), G = 3+6*2 = 15
                // (0F), so temp is "1E240F".
                Byte byteB = (Byte)(hardwareSerialNo[0] + (hardwareSerialNo[3] * 2) + (hardwareSerialNo[6] * 3));
                Byte byteA = (Byte)(hardwareSerialNo[1] + (hardwareSerialNo[4] * 2) + (hardwareSerialNo[7] * 3));
                Byte byteG = (Byte)(hardwareSerialNo[2] + (hardwareSerialNo[5] * 2));
                string temp = String.Format("{0:X2}{1:X2}{2:X2}", byteB, byteA, byteG);

                // Takes the even then the odd digit positions: "1E240F" becomes "120E4F".
                serialNo += temp[0].ToString();
                serialNo += temp[2].ToString();
                serialNo += temp[4].ToString();
                serialNo += temp[1].ToString();
                serialNo += temp[3].ToString();
                serialNo += temp[5].ToString();
            }

            return serialNo;
        }
    }
}
