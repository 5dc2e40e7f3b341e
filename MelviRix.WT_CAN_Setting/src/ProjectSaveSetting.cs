namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// 工程保存配置文件データ
    /// </summary>
    public class ProjectSaveSetting
    {
        /// <summary>
        /// 保存文件版本号
        /// </summary>
        public int Version;

        /// <summary>
        /// 设备配置
        /// </summary>
        public DeviceUnit DeviceUnit;
    }
}
