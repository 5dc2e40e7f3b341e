using System.Runtime.Serialization;

namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// 系统语言 (SystemSettingPanel's radio buttons pass these values)
    /// </summary>
    public enum SystemLanguage
    {
        English = 0,
        Chinese = 1,
        Japanese = 2
    }

    /// <summary>
    /// 界面外观设置
    /// </summary>
    [DataContract]
    public class AppearanceSetting
    {
        [DataMember]
        public SystemLanguage Language { get; set; }

        public static AppearanceSetting CreateNewAppearanceSetting()
        {
            return new AppearanceSetting { Language = SystemLanguage.Chinese };
        }
    }
}
