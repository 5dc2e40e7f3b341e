/*
 * Keeps the application's files in a WT-CAN folder under the user's roaming application data, and
 * stores the view setting there as UTF-8 JSON. The two extension methods wrap
 * DataContractJsonSerializer. ObjectToJsonString serializes by the object's runtime type.
 * JsonStringToObject reads by the requested type T, and turns any failure into null rather than an
 * exception.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// 应用程序的文件夹、界面设置和Json转换
    /// </summary>
    public static class AppHelper
    {
        private const string viewSettingFileName = "ViewSetting.json";
        /// <summary>
        /// The adapter runs MiniOS7, so the settings file has an 8.3 name.
        /// </summary>
        private const string canSettingFileName = "WTCANSET.TXT";

        /// <summary>
        /// 取得应用程序数据文件夹 (made when missing)
        /// </summary>
        public static string GetAppDataFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WT-CAN");
            // CreateDirectory does nothing when the folder exists, so every path getter can call
            // this first and a later write never meets a missing folder.
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string GetCANSettingFilePath()
        {
            return Path.Combine(GetAppDataFolder(), canSettingFileName);
        }

        /// <summary>
        /// False when no view setting has been saved.
        /// </summary>
        public static bool LoadViewSetting(out ViewSetting setting)
        {
            setting = null;
            string path = Path.Combine(GetAppDataFolder(), viewSettingFileName);
            if (File.Exists(path))
            {
                // If the file exists but does not parse, setting stays null, so it is handled
                // exactly like having no saved file.
                File.ReadAllText(path, Encoding.UTF8).JsonStringToObject(out setting);
            }
            return setting != null;
        }

        public static void SaveViewSetting(ViewSetting setting)
        {
            string json;
            setting.ObjectToJsonString(out json);
            File.WriteAllText(Path.Combine(GetAppDataFolder(), viewSettingFileName), json, Encoding.UTF8);
        }

        /// <summary>
        /// Json文字列から反序列化; null or text that does not parse gives null.
        /// </summary>
        public static void JsonStringToObject<T>(this string json, out T obj) where T : class
        {
            obj = null;
            if (json != null)
            {
                try
                {
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                    {
                        // The as-cast gives null rather than throwing when the read object is of
                        // another type. Malformed JSON throws, the empty catch swallows it, and
                        // obj stays null.
                        obj = new DataContractJsonSerializer(typeof(T)).ReadObject(ms) as T;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public static void ObjectToJsonString(this object obj, out string json)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new DataContractJsonSerializer(obj.GetType()).WriteObject(ms, obj);
                // The serializer writes UTF-8 by default, so decoding the buffer's bytes as UTF-8
                // gives back the JSON text.
                json = Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
