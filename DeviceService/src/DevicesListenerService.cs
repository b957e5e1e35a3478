/*
 * Runs a single process-wide listener that relays device state changes to subscribers. GetInstance
 * creates the instance lazily under a mutex. OnDeviceModeChanged rebuilds the incoming arguments
 * and drops the NONE, DFU, NOT_DFU, RECOVERY and NOT_RECOVERY states. For other states it attaches
 * the device information from GetDeviceInfo, logs the change and raises DeviceModeChangedEvent.
 * Disposing only clears the listening flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DeviceService
{
    public partial class DevicesListenerService : IDisposable
    {
        static Mutex _mut = new Mutex();
        static DevicesListenerService m_instance = null;
        static Mutex _deviceInfoMutex = new Mutex();
        private unsafe IConnectListener* m_iConnectLister;
        private Dictionary<int, DeviceInfoWrapper> DeviceInfoDictionary;
        private bool islisten;

		public static DevicesListenerService GetInstance()
		{
			if( null == m_instance )
			{
				_mut.WaitOne();
				// The second check inside the mutex stops two threads that both saw null from
				// creating two instances.
				if( null == m_instance )
					m_instance = new DevicesListenerService();
				_mut.ReleaseMutex();
			}
			return m_instance;
		}

		public event DeviceModeChangedEventHander DeviceModeChangedEvent;
		public void OnDeviceModeChanged(object sender, EventArgs arg)
		{
			DeviceModeChangedArgs args = arg as DeviceModeChangedArgs;
			// arg must be a DeviceModeChangedArgs whose DeviceHandle boxes an int; any other boxed
			// type, such as a long, makes this unboxing cast throw InvalidCastException.
			int cHandle = (int)args.DeviceHandle;
			DeviceModeChangedArgs args2 = new DeviceModeChangedArgs();
			args2.DeviceHandle = cHandle;
			// Enum.ToObject converts the incoming mode, whatever its enum type, to the DeviceState
			// with the same numeric value.
			args2.Mode = (DeviceState)Enum.ToObject(typeof(DeviceState), args.Mode);
			if ((DeviceState)args2.Mode != DeviceState.ENUM_DEVICE_STATE_NONE 
				&& (DeviceState)args2.Mode != DeviceState.ENUM_DEVICE_STATE_DFU
				&& (DeviceState)args2.Mode != DeviceState.ENUM_DEVICE_STATE_NOT_DFU
				&& (DeviceState)args2.Mode != DeviceState.ENUM_DEVICE_STATE_NOT_RECOVERY
				&& (DeviceState)args2.Mode != DeviceState.ENUM_DEVICE_STATE_RECOVERY)
			{
				args2.Device = GetDeviceInfo(cHandle);
				args2.DeviceUUID = args2.Device.UniqueDeviceID;
                Logger.GetInstance().logMessage(string.Format("DeviceStateChanged: State:{0},UUID:{1},handle:{2}",
                    args2.Mode, args2.DeviceUUID, args2.DeviceHandle));
				// Copied to a local so that a handler removed on another thread between the null
				// check and the call cannot cause a null invocation.
				DeviceModeChangedEventHander handle = DeviceModeChangedEvent;
				if( null != handle )
					handle(sender, args2);
			}
		}
		public bool isListen() 
		{
			return islisten;
		}

		unsafe private DevicesListenerService()
		{
			DeviceInfoDictionary = new Dictionary<int, DeviceInfoWrapper>();
			m_iConnectLister = null;
		}

		private unsafe void Destroy()
		{
			islisten = false;
		}
		#region IDisposable Members
		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
				return;

			islisten = false;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
    }
}
