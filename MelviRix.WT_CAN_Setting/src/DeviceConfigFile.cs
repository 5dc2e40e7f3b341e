/*
 * Holds the application's two configuration texts in static fields, loaded once when the class is
 * first used. The static constructor sets the file names and calls LoadConfig. LoadConfig decrypts
 * the language-specific device configuration from the executable's folder and reads the plain save
 * file from the application data folder. GetDeviceConfig and GetSaveDeviceConfig return these
 * cached strings, while WriteDeviceConfig writes new save text to disk without refreshing the
 * cached copy.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using MelviRix.Log;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// 设备の配置文件
    /// </summary>
    public class DeviceConfigFile
    {
        private static string configFileName;
        private static string configFileName_En;
        private static String saveConfigFileName;
        private static String strConfig;
        private static String strSaveConfig;
        public static ProjectSaveSetting deviceUnitSave;

        /// <summary>
        /// 静的构造函数
        /// </summary>
        static DeviceConfigFile()
        {
            configFileName = "ConfigC.ini";
            configFileName_En = "ConfigE.ini";
            saveConfigFileName = "ConfigSave.iwp";
            strConfig = null;
            strSaveConfig = null;
            deviceUnitSave = null;
            // Runs once, at first access to the class, so the language in
            // MainWindow.CurrentLanguage at that moment decides which file is loaded for the rest
            // of the run.
            LoadConfig();
        }

        /// <summary>
        /// 取得设备文件
        /// </summary>
        /// <returns></returns>
        public static string GetDeviceConfig()
        {
            // Returns null if loading failed before decryption, and an empty string if decryption
            // failed.
            return strConfig;
        }

        /// <summary>
        /// 取得保存设备文件
        /// </summary>
        /// <returns></returns>
        public static string GetSaveDeviceConfig()
        {
            // Returns null if either read in LoadConfig failed.
            return strSaveConfig;
        }

        /// <summary>
        /// 写入设备文件
        /// </summary>
        /// <param name="strConfig">设备文件</param>
        /// <param name="savePath">保存文件夹路径</param>
        /// <returns>是否写入成功</returns>
        public static bool WriteDeviceConfig(string strConfig, string savePath = "")
        {
            try
            {
                // An empty path selects the default save file in the app data folder. A write
                // failure returns false.
                if (savePath == "")
                {
                    savePath = AppHelper.GetAppDataFolder() + "\\" + saveConfigFileName;
                }
                // Saved as UTF-16 (Encoding.Unicode), matching how LoadConfig reads the save file
                // back.
                File.WriteAllText(savePath, strConfig, Encoding.Unicode);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 文件加载
        /// </summary>
        private static void LoadConfig()
        {
            try
            {
                // Any language other than Chinese or English falls back to the Chinese file.
                string path = configFileName;
                if (MainWindow.CurrentLanguage == SystemLanguage.Chinese)
                {
                    path = configFileName;
                }
                else if (MainWindow.CurrentLanguage == SystemLanguage.English)
                {
                    path = configFileName_En;
                }
                // The encrypted file lives next to the executable. If this read throws, the save
                // file below is not read either, and every error here is swallowed.
                strConfig = DecryptFile(File.ReadAllText(System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\" + path, Encoding.UTF8));
                strSaveConfig = File.ReadAllText(AppHelper.GetAppDataFolder() + "\\" + saveConfigFileName, Encoding.Unicode);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 文件解密
        /// </summary>
        /// <param name="value">文件内容</param>
        /// <returns>解密後内容</returns>
        public static string DecryptFile(string value)
        {
            string strValue = "";
            try
            {
                // The key bytes are the UTF-16 encoding of the key string, so each character adds
                // two bytes. Rijndael accepts only 16, 24 or 32 byte keys.
                var key = new UnicodeEncoding().GetBytes("<config-key>");
                // The file text must be Base64; anything else throws and ends in the catch below.
                var utf8EncryptedNoBOM = Convert.FromBase64String(value);
                var provider = new RijndaelManaged { Key = key, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 };
                // ECB mode with PKCS7 padding: each 16-byte block is decrypted on its own, and the
                // padding is stripped from the last block.
                var decrypted = provider.CreateDecryptor().TransformFinalBlock(utf8EncryptedNoBOM, 0, utf8EncryptedNoBOM.Length);
                return Encoding.UTF8.GetString(decrypted);
            }
            catch (Exception ex)
            {
                // Failures are logged, and the method returns an empty string rather than
                // throwing.
                LogWriter.Instance.WriteToLog(MelviRix.Log.EventLogEntryType.Error, string.Format("Error happened in DecryptFile(). Detail:{0}", ex.Message));
            }

            return strValue;
        }
    }
}
