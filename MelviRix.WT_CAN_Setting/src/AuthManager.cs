using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviRix.WT_CAN_Setting;

namespace MelviRix.SerialNo
{
    /// <summary>
    /// 授权管理: licence files in a subfolder of the app data folder, protected as the device
    /// config is. Each lists device serial numbers, one a line.
    /// </summary>
    public static class AuthManager
    {
        public static string authFileSubFolder = AuthDataModel.authFileSubFolder;

        private static List<string> serialNumbers = new List<string>();

        public static List<string> SerialNumbers
        {
            get { return serialNumbers; }
        }

        public static string GetAuthFolder()
        {
            return Path.Combine(AppHelper.GetAppDataFolder(), authFileSubFolder);
        }

        /// <summary>
        /// A file that does not decrypt licenses nothing.
        /// </summary>
        public static void LoadAuthFile()
        {
            List<string> serials = new List<string>();
            if (Directory.Exists(GetAuthFolder()))
            {
                foreach (string file in Directory.GetFiles(GetAuthFolder()))
                {
                    string content = DeviceConfigFile.DecryptFile(File.ReadAllText(file));
                    serials.AddRange(content.Split('\r', '\n').Select(line => line.Trim()).Where(line => line.Length > 0));
                }
            }
            serialNumbers = serials;
        }

        public static bool HasAuth(string serialNo)
        {
            return serialNumbers.Contains(serialNo);
        }
    }

    public class AuthDataModel
    {
        /// <summary>
        /// 授权文件的子文件夹
        /// </summary>
        public static string authFileSubFolder = "Auth";
    }
}
