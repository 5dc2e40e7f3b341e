/*
 * States of a CAN channel list, and the delegate type through which a panel reports the current
 * state.
 */
namespace MelviRix.CANDevice
{
    /// <summary>
    /// CAN通道列表的状态
    /// </summary>
    public enum CANChannelValidType
    {
        Unknown,
        AllValid,
        NoChannel,
        HasError
    }

    public delegate CANChannelValidType GetCANChannelValidHandler();
}
