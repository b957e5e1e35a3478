/*
 * Delegate types for handlers of device mode changes and of progress changes.
 */
using System;

namespace DeviceService
{
    public delegate void DeviceModeChangedEventHander(object sender, DeviceModeChangedArgs args);

    public delegate void ProgressChangedEventHander(object sender, ProgressChangedArgs args);
}
