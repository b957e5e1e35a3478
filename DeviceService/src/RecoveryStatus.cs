using System;

namespace DeviceService
{
    /// <summary>
    /// Where one category of a restore stands. A new manager starts at EM_START.
    /// </summary>
    public enum RecoveryStatus
    {
        EM_START,
        EM_STOP,
        EM_FINISH
    }
}
