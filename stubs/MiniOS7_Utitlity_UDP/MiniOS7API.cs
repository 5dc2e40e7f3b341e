// Stand-in for the MiniOS7 UDP utility library and the CAN adapter (a device) it talks to.
// The adapter is a folder on this machine named by the environment variable
// MINIOS7_ADAPTER_DIR: "adapter.ini" holds its settings as key=value lines (ip, mask, gate,
// alias, mac, serial = the 8 hardware serial bytes in hex, disksize = bytes), and "disk" is its
// disk. Only the members that CANAdapterConfigurator calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace MiniOS7_Utitlity_UDP
{
    public class NetInfo
    {
        public string ip;
        public string mask;
        public string gate;
        public string alias;
        public string mac;
    }

    public class FileListInfo
    {
        public long FreeSize;
    }

    public class MiniOS7API
    {
        private const string SettingFileName = "adapter.ini";
        private const string DiskFolderName = "disk";

        private UdpClient client = null;
        private bool connected = false;
        private Dictionary<string, string> pending = new Dictionary<string, string>();

        public int Timeout { get; set; }

        public void Init(UdpClient udpClient)
        {
            // The client is only stored. This stub reads the adapter from a folder and never sends
            // on the client, while the library talks to the adapter over UDP.
            client = udpClient;
        }

        /// <summary>
        /// Lists the adapter described by the folder; empty when there is none.
        /// </summary>
        public List<NetInfo> Broadcast()
        {
            List<NetInfo> cards = new List<NetInfo>();
            Dictionary<string, string> setting = ReadSetting();
            if (setting != null)
            {
                cards.Add(new NetInfo
                {
                    ip = Get(setting, "ip"),
                    mask = Get(setting, "mask"),
                    gate = Get(setting, "gate"),
                    alias = Get(setting, "alias"),
                    mac = Get(setting, "mac")
                });
            }
            return cards;
        }

        /// <summary>
        /// Only the adapter's own address answers; any other address fails as a timeout would.
        /// </summary>
        public bool Connect(string ip)
        {
            Dictionary<string, string> setting = ReadSetting();
            connected = setting != null && Get(setting, "ip") == ip;
            pending.Clear();
            return connected;
        }

        public void Disconnect()
        {
            connected = false;
        }

        public void SetIP(string ip)
        {
            CheckConnected();
            pending["ip"] = ip;
        }

        public void SetMask(string mask)
        {
            CheckConnected();
            pending["mask"] = mask;
        }

        public void SetGateway(string gateway)
        {
            CheckConnected();
            pending["gate"] = gateway;
        }

        /// <summary>
        /// The adapter restarts with the address values sent since Connect.
        /// </summary>
        public void Reset()
        {
            CheckConnected();
            Dictionary<string, string> setting = ReadSetting();
            foreach (KeyValuePair<string, string> item in pending)
            {
                setting[item.Key] = item.Value;
            }
            File.WriteAllLines(Path.Combine(AdapterDir(), SettingFileName), setting.Select(item => item.Key + "=" + item.Value));
            pending.Clear();
            connected = false;
        }

        public void EraseDisk()
        {
            CheckConnected();
            foreach (string file in Directory.GetFiles(DiskDir()))
            {
                File.Delete(file);
            }
        }

        public FileListInfo GetFreeSize()
        {
            CheckConnected();
            long used = Directory.GetFiles(DiskDir()).Sum(file => new FileInfo(file).Length);
            return new FileListInfo { FreeSize = long.Parse(Get(ReadSetting(), "disksize")) - used };
        }

        public string UpLoadFile(string path)
        {
            if (!connected)
            {
                return "Port is not open";
            }
            try
            {
                File.Copy(path, Path.Combine(DiskDir(), Path.GetFileName(path)), true);
            }
            catch (Exception ex)
            {
                return "Upload error: " + ex.Message;
            }
            return "Upload " + Path.GetFileName(path) + " finish";
        }

        public string SendCommand(string command)
        {
            CheckConnected();
            string reply = "Unknown command";
            if (command == "ver")
            {
                reply = "MiniOS7 adapter\r\nSerial number = " + Get(ReadSetting(), "serial") + "\r\n";
            }
            return reply;
        }

        private void CheckConnected()
        {
            if (!connected)
            {
                throw new TimeoutException("Timeout: the adapter does not answer");
            }
        }

        private static string AdapterDir()
        {
            return Environment.GetEnvironmentVariable("MINIOS7_ADAPTER_DIR");
        }

        private static string DiskDir()
        {
            string dir = Path.Combine(AdapterDir(), DiskFolderName);
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static Dictionary<string, string> ReadSetting()
        {
            string dir = AdapterDir();
            if (string.IsNullOrEmpty(dir) || !File.Exists(Path.Combine(dir, SettingFileName)))
            {
                return null;
            }
            Dictionary<string, string> setting = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(Path.Combine(dir, SettingFileName)))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                {
                    setting[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
            return setting;
        }

        private static string Get(Dictionary<string, string> setting, string key)
        {
            string value;
            return setting.TryGetValue(key, out value) ? value : "";
        }
    }
}
