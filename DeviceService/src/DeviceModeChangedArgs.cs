/*
 * Carries a device state change: its mode, native handle, unique ID and device-information
 * wrapper. The defaults are an empty UUID and the NONE state.
 */
using System;

namespace DeviceService
{
    public class DeviceModeChangedArgs:EventArgs
    {
		private Enum mode;
		private string uuid;
		private DeviceInfoWrapper device;
		/// <summary>
		/// Held boxed; DevicesListenerService unboxes it as int, so it must contain an int.
		/// </summary>
		private ValueType handle;

		public Enum Mode
		{
			get { return this.mode; }
			set { this.mode = value; }
		}

		public ValueType DeviceHandle
		{
			get { return this.handle; }
			set { this.handle = value; }
		}

		public String DeviceUUID
		{
			get { return this.uuid; }
			set { this.uuid = value; }
		}

		public DeviceInfoWrapper Device
		{
			get { return this.device; }
			set { this.device = value; }
		}
        public DeviceModeChangedArgs()
        {
			uuid = "";
			mode = DeviceState.ENUM_DEVICE_STATE_NONE;
        }
    }
}
