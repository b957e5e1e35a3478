using System;

namespace DeviceDataTransfer.Models
{
    /// <summary>
    /// Where a phone stands on the connect screen.
    /// </summary>
    public enum ConnectedDeviceStatus
    {
        DisConnected,
        ConnectedFailed,
        NeedUnLock,
        NeedTrust,
        prepared
    }

    /// <summary>
    /// What the connect page shows: the two phones, or the source's data to select.
    /// </summary>
    public enum ConnectPageStatus
    {
        connect,
        selectdata
    }
}
