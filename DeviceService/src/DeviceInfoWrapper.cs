/*
 * Presents a native device-information record as managed properties and frees that record on
 * dispose. A caller assigns the pointer through deviceInfo; each string property then copies the
 * matching native text into a new string, the long properties read numeric fields, and
 * BatteryIsCharging turns a numeric flag into a bool. While the pointer is null, every string
 * property returns an empty string, every long returns 0 and the bool returns false. Dispose
 * releases the record through NativeMethods.delete and clears the pointer, after which the
 * properties fall back to those defaults.
 */
using System;

namespace DeviceService
{
    public class DeviceInfoWrapper:IDisposable
    {
		/// <summary>
		/// Owned by this wrapper once assigned: Destroy frees it, so it must not be freed elsewhere
		/// or handed to two wrappers.
		/// </summary>
		private unsafe DeviceInfo* m_pDeviceInfo;


		public unsafe string DeviceClass
		{
			get
			{

				// new string(char*) reads up to the first null character, so the field must hold
				// terminated text; a fresh string is built on every read.
				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->DeviceClass) : "";
			}
		}

		public unsafe string ProductType
		{
			get
			{

				// Each string property below follows the same pattern: a null pointer gives an
				// empty string, otherwise a copy of the native text.
				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->ProductType) : "";
			}
		}

		public unsafe string ProductVersion
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->ProductVersion) : "";
			}
		}

		public unsafe string SerialNumber
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->SerialNumber) : "";
			}
		}

		public unsafe string UniqueDeviceID
		{
			get
			{

				// DevicesListenerService copies this value into DeviceModeChangedArgs.DeviceUUID.
				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->UniqueDeviceID) : "";
			}
		}

		public unsafe string ModelNumber
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->ModelNumber) : "";
			}
		}

		public unsafe string BuildVersion
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->BuildVersion) : "";
			}
		}

		public unsafe string HardwareModel
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->HardwareModel) : "";
			}
		}

		public unsafe string BorderColor
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->BorderColor) : "";
			}
		}

		public unsafe string DeviceColor
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->DeviceColor) : "";
			}
		}

		public unsafe string RegionInfo
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->RegionInfo) : "";
			}
		}

		public unsafe string CPUArchitecture
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->CPUArchitecture) : "";
			}
		}

		public unsafe string WiFiAddress
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->WiFiAddress) : "";
			}
		}

		public unsafe string BluetoothAddress
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->BluetoothAddress) : "";
			}
		}

		public unsafe string PartitionType
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->PartitionType) : "";
			}
		}

		public unsafe string FirmwareVersion
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->FirmwareVersion) : "";
			}
		}

		public unsafe string ActivationState
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->ActivationState) : "";
			}
		}

		public unsafe string ActivationStateAcknowledged
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->ActivationStateAcknowledged) : "";
			}
		}

		public unsafe string BasebandVersion
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->BasebandVersion) : "";
			}
		}

		public unsafe string BasebandBootloaderVersion
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->BasebandBootloaderVersion) : "";
			}
		}

		public unsafe string BasebandChipId
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->BasebandChipId) : "";
			}
		}

		public unsafe string BasebandGoldCertId
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->BasebandGoldCertId) : "";
			}
		}

		public unsafe string IntegratedCircuitCardIdentity
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->IntegratedCircuitCardIdentity) : "";
			}
		}

		public unsafe string InternationalMobileEquipmentIdentity
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->InternationalMobileEquipmentIdentity) : "";
			}
		}

		public unsafe string InternationalMobileSubscriberIdentity
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->InternationalMobileSubscriberIdentity) : "";
			}
		}

		public unsafe string MLBSerialNumber
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->MLBSerialNumber) : "";
			}
		}

		public unsafe string MobileSubscriberCountryCode
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->MobileSubscriberCountryCode) : "";
			}
		}

		public unsafe string MobileSubscriberNetworkCode
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->MobileSubscriberNetworkCode) : "";
			}
		}

		public unsafe string PasswordProtected
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->PasswordProtected) : "";
			}
		}

		public unsafe string PhoneNumber
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->PhoneNumber) : "";
			}
		}

		public unsafe string ProductionSOC
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->ProductionSOC) : "";
			}
		}

		public unsafe string ProtocolVersion
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->ProtocolVersion) : "";
			}
		}

		public unsafe string SDIOProductInfo
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->SDIOProductInfo) : "";
			}
		}

		public unsafe string SIMStatus
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->SIMStatus) : "";
			}
		}

		public unsafe string SoftwareBundleVersion
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->SoftwareBundleVersion) : "";
			}
		}

		public unsafe string SupportedDeviceFamilies
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->SupportedDeviceFamilies) : "";
			}
		}

		public unsafe string SomebodySetTimeZone
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->SomebodySetTimeZone) : "";
			}
		}

		public unsafe string TimeIntervalSince1970
		{
			get
			{

				// Returned as the text stored natively; no numeric conversion happens here.
				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->TimeIntervalSince1970) : "";
			}
		}

		public unsafe string TimeZone
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->TimeZone) : "";
			}
		}

		public unsafe string TimeZoneOffsetFromUTC
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->TimeZoneOffsetFromUTC) : "";
			}
		}

		public unsafe string UniqueChipID
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->UniqueChipID) : "";
			}
		}

		public unsafe string Uses24HourClock
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->Uses24HourClock) : "";
			}
		}

		public unsafe string iTunesHasConnected
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? new string(m_pDeviceInfo->iTunesHasConnected) : "";
			}
		}
		//long values
		public unsafe long CurrentBatteryCapacity
		{
			get
			{

				// 0 stands for both a missing record and a stored zero, so callers cannot tell
				// them apart from this value alone.
				return (this.m_pDeviceInfo != null) ? m_pDeviceInfo->CurrentBatteryCapacity : 0;
			}
		}

		public unsafe long FullChargeCapacity
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? m_pDeviceInfo->FullChargeCapacity : 0;
			}
		}

		public unsafe long DesignChargeCapacity
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? m_pDeviceInfo->DesignChargeCapacity : 0;
			}
		}

		public unsafe long TotalDiskCapacity
		{
			get
			{

				// Capacity and availability fields are passed through unscaled; any unit
				// conversion is up to the caller.
				return (this.m_pDeviceInfo != null) ? m_pDeviceInfo->TotalDiskCapacity : 0;
			}
		}

		public unsafe long TotalDataCapacity
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? m_pDeviceInfo->TotalDataCapacity : 0;
			}
		}

		public unsafe long TotalDataAvailable
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? m_pDeviceInfo->TotalDataAvailable : 0;
			}
		}

		public unsafe long TotalSystemAvailable
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? m_pDeviceInfo->TotalSystemAvailable : 0;
			}
		}

		public unsafe long TotalSystemCapacity
		{
			get
			{

				return (this.m_pDeviceInfo != null) ? m_pDeviceInfo->TotalSystemCapacity : 0;
			}
		}
		//bool value

		public unsafe bool BatteryIsCharging
		{
			get
			{

				// Any nonzero native value counts as charging; with no record the answer is false.
				return (this.m_pDeviceInfo != null) ? m_pDeviceInfo->BatteryIsCharging != 0 : false;
			}
		}
        
        /// <summary>
        /// Raw access to the held record; reading it after Dispose gives null.
        /// </summary>
        public unsafe DeviceInfo* deviceInfo
        {
            get { return this.m_pDeviceInfo; }
            // Assigning replaces the pointer without freeing the previous one, and Dispose frees
            // only the one held at that moment.
            set { m_pDeviceInfo = value; }
        }
        #region IDisposable Members
        /// <summary>
        /// Shared by the disposal path; it leaves the wrapper holding no record, so every property
        /// returns its default.
        /// </summary>
        unsafe private void Destroy()
		{
			// The pointer is cleared after freeing, so a second Dispose frees nothing.
			if (m_pDeviceInfo != null)
				NativeMethods.delete(m_pDeviceInfo, 236u);
			// Cleared even when it was already null, so the pointer ends null on every path.
			m_pDeviceInfo = null;
		}
        protected virtual void Dispose(bool disposing)
		{
			// Only the explicit path (disposing true) frees the record; a false call returns
			// without touching it.
			if (!disposing)
				return;
			Destroy();
		}

		public void Dispose()
		{
			// Runs the disposing path, which frees the native record through Destroy.
			Dispose(true);
			// Tells the runtime this object needs no finalizer run, since the record is already
			// freed.
			GC.SuppressFinalize(this);
		}
		#endregion
    }
}
