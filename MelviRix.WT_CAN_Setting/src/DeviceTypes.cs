namespace MelviRix.WT_CAN_Setting
{
    /// <summary>
    /// デバイス定義 (types after WT3000E take MBT00.EXE from a subfolder of their name)
    /// </summary>
    public enum DeviceTypes
    {
        WT3000E,
        WT5000,
        WT1800E
    }

    /// <summary>
    /// CAN通道数量的限制
    /// </summary>
    public enum CANLimitCode
    {
        None,
        Standard,
        Transmission
    }

    /// <summary>
    /// 通道類型
    /// </summary>
    public enum ChannelTypes
    {
        None,
        Element,
        Sigma,
        Other,
        Motor,
        Fixed
    }

    public delegate void StateBarChangeEvent(object sender, DeviceUnit deviceUnit);
}
