using System;

namespace DeviceService
{
    public partial class DevicesListenerService
    {
        /// <summary>
        /// Creates the native listener and hands each of its reports to OnDeviceModeChanged. A
        /// second call does nothing.
        /// </summary>
        public unsafe void StartListen()
        {
            if (islisten)
                return;
            m_iConnectLister = Module1.CreateConnectListener((handle, state) =>
            {
                DeviceModeChangedArgs args = new DeviceModeChangedArgs();
                args.DeviceHandle = handle;
                args.Mode = state;
                OnDeviceModeChanged(this, args);
            });
            islisten = true;
        }

        /// <summary>
        /// The phone's record, read once a handle and kept, so that a phone that has gone is
        /// still named when its disconnect is reported.
        /// </summary>
        public unsafe DeviceInfoWrapper GetDeviceInfo(int deviceHandle)
        {
            _deviceInfoMutex.WaitOne();
            try
            {
                DeviceInfoWrapper info;
                if (!DeviceInfoDictionary.TryGetValue(deviceHandle, out info))
                {
                    info = new DeviceInfoWrapper();
                    info.deviceInfo = Module1.GetDeviceInfo(deviceHandle);
                    DeviceInfoDictionary[deviceHandle] = info;
                }
                return info;
            }
            finally
            {
                _deviceInfoMutex.ReleaseMutex();
            }
        }
    }
}
