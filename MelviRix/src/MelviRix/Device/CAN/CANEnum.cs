/*
 * Enumerations for CAN frame format, signal value type, byte order and adapter configuration
 * results.
 */
using System;

namespace MelviRix.Device.CAN
{
    /// <summary>
    /// The file writer stores the frame format, value type and byte order as these numbers, so
    /// changing a value changes the file format.
    /// </summary>
    public enum CANFrameFormat
    {
        STD = 0,
        XTD = 1
    }

    public enum CANValueType
    {
        Unsigned = 0,
        Signed = 1,
        Float = 2,
        Double = 3,
    }

    public enum CANEndianType
    {
        Little=0,
        Big=1,
    }

    public enum CANErrorCode
    {
        None = 0,
        CommError = 1,
        NotEnoughSpace = 2,
        UploadFileError = 3,
        PortNotOpen = 4,
        UploadTimeOut = 5,
        UploadCancelled = 6,
        IllegalModule = 7,
        NoAuth = 8,

        // The names CANSettingSendPanel reads for the failures WriteFile reports.
        Success = None,
        WriteFileFailed = UploadFileError,
        OpenSessionFailed = PortNotOpen,
        EraseFailed = NotEnoughSpace,
        CreateFileFailed = CommError,
        CloseFileFailed = UploadTimeOut,
        InitializeFailed = UploadCancelled,
    }
}
