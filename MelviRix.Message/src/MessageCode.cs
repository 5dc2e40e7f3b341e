namespace MelviRix.Message
{
    public enum MessageType
    {
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// 0 is no button, as when the dialog is closed without a click.
    /// </summary>
    public enum MessageBtns
    {
        Button01 = 1,
        Button02,
        Button03
    }

    /// <summary>
    /// Returning false keeps the dialog open.
    /// </summary>
    public delegate bool BtnClickedHandler(MessageDialog dialog);

    /// <summary>
    /// Shown as "(E…)" with the value; the number in a name is its value.
    /// </summary>
    public enum ErrorCode
    {
        None = 0,
        UnhandleException = 3001,
        ID3002_OpenManualInvalid = 3002,
        ID3003_OpenFileInvalid = 3003,
        ID3004_SaveDataInvalid = 3004,
        SendFileFail = 3005,
        WriteFileFail = 3006,
        ConnectAdapterFail = 3007,
        SetAdapterCommFail = 3008,
        NoAuth = 3009,
        ID3011_DBCWriteFail = 3011,
        ID3012_NoneCANData = 3012,
        ID3013_FileVersionError = 3013,
        CAN通道数量大于设定值 = 3014,
        CAN通道数量大于传送能力 = 3015,
        ID3016_CANSettingError = 3016,
        达到单元可使用的最大CAN通道数量 = 3017,
    }

    /// <summary>
    /// Shown as "(W…)" with the value. Every text takes the channel count as {0}.
    /// </summary>
    public enum WarningCode
    {
        ID2003_MoreThanRxCount = 2003,
        ID2004_MoreThanTxCount = 2004,
        ID2005_IncompletedAllChannel = 2005,
        ID2006_MoreThanStandardTxCount = 2006,
        添加固定CAN通道后不能分配 = 2007,
        添加固定CAN通道后数量就会超过规定值2 = 2008,
        添加固定CAN通道后数量就会超过发送能力 = 2009,
    }

    /// <summary>
    /// Shown as "(M…)" with the value.
    /// </summary>
    public enum MessageCode
    {
        MS_Success = 1001,
        MS_ConfigChanged = 1002,
    }

    public enum InstantMessageType
    {
        Task = 0,
        Test = 1,
        Bench = 2,
        Device = 3,
        Project = 4,
        Folder = 5,
    }

    /// <summary>
    /// Each code sits in the block of 100 of its InstantMessageType.
    /// </summary>
    public enum InstantMessageCode
    {
        IMTrailTimeup = 1,
        IMTestAlarmOn = 101,
        IMTestAlarmOff = 102,
        IMTempUpMeetCondition = 201,
        IMDeviceCommError = 301,
        IMDeviceCommRecovery = 302,
        IMDiskNotEnough = 501,
    }
}
