using System.Collections.Generic;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// 工程设置の配置文件数据
    /// </summary>
    public class ProjectSetting
    {
        /// <summary>
        /// 设备配置List
        /// </summary>
        public List<DeviceUnit> DeviceUnitList;

        /// <summary>
        /// 从Json文字列反序列化得到文件
        /// </summary>
        /// <param name="jsonStr">Json文字列</param>
        /// <param name="setting">反序列化後文件</param>
        public static void LoadSetting(string jsonStr, out ProjectSetting setting)
        {
            // The out value is whatever AppHelper.JsonStringToObject produces. This wrapper adds
            // no validation of its own.
            AppHelper.JsonStringToObject(jsonStr, out setting);
        }
    }
}
