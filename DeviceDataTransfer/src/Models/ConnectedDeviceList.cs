using System;
using System.Collections.Generic;
using System.Linq;
using DeviceService;

namespace DeviceDataTransfer.Models
{
    /// <summary>
    /// The phones on the cable, kept up to date from DevicesListenerService's reports. A phone in
    /// recovery mode is never reported, and a disconnected phone leaves the list.
    /// </summary>
    public class ConnectedDeviceList
    {
        public delegate void DeviceListChangedHandler(object sender);
        public event DeviceListChangedHandler DeviceListChangedEvent;

        private static readonly object instancelock = new object();
        private static ConnectedDeviceList instance = null;
        private readonly List<ConnectedDeviceInfo> devices = new List<ConnectedDeviceInfo>();

        /// <summary>
        /// The list of the process; the first call starts the listener that feeds it.
        /// </summary>
        public static ConnectedDeviceList GetInstance()
        {
            lock (instancelock)
            {
                if (instance == null)
                {
                    instance = new ConnectedDeviceList();
                    DevicesListenerService.GetInstance().DeviceModeChangedEvent += instance.OnDeviceModeChanged;
                    DevicesListenerService.GetInstance().StartListen();
                }
                return instance;
            }
        }

        public List<ConnectedDeviceInfo> QueryAll()
        {
            lock (this.devices)
            {
                return new List<ConnectedDeviceInfo>(this.devices);
            }
        }

        /// <summary>
        /// The phone with this UUID, or null when it is not connected.
        /// </summary>
        public ConnectedDeviceInfo Query(string uuid)
        {
            lock (this.devices)
            {
                return this.devices.FirstOrDefault(d => d.UUID == uuid);
            }
        }

        private void OnDeviceModeChanged(object sender, DeviceModeChangedArgs args)
        {
            lock (this.devices)
            {
                ConnectedDeviceInfo device = this.devices.FirstOrDefault(d => d.UUID == args.DeviceUUID);
                if ((DeviceState)args.Mode == DeviceState.ENUM_DEVICE_STATE_DISCONNECTED)
                {
                    this.devices.Remove(device);
                }
                else
                {
                    if (device == null)
                    {
                        device = new ConnectedDeviceInfo(args.Device, (int)args.DeviceHandle);
                        this.devices.Add(device);
                    }
                    device.IsTrusted = (DeviceState)args.Mode != DeviceState.ENUM_DEVICE_STATE_WAIT_TRUST;
                    device.Update();
                }
            }
            DeviceListChangedHandler handler = this.DeviceListChangedEvent;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
