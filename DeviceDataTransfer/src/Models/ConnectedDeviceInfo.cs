using System;
using DeviceService;
using Peldabex.UI.Presentation;

namespace DeviceDataTransfer.Models
{
    /// <summary>
    /// One connected phone: what it is, its capacities, its state and the manager that talks to it.
    /// </summary>
    public class ConnectedDeviceInfo : ViewModelBase
    {
        /// <summary>
        /// These facts are read once. The sizes, type and version are never refreshed afterwards,
        /// so they show the phone as it was when the report arrived.
        /// </summary>
        public ConnectedDeviceInfo(DeviceInfoWrapper info, int deviceHandle)
        {
            Version version;
            this.UUID = info.UniqueDeviceID;
            this.DeviceType = info.ProductType;
            // A version that cannot be parsed becomes 0.0.
            this.SystemVersion = Version.TryParse(info.ProductVersion, out version) ? version : new Version();
            this.TotalSize = info.TotalDataCapacity;
            this.RestSize = info.TotalDataAvailable;
            this.Manager = new DeviceManager(deviceHandle);
            // The name is read through the manager, so the manager must be created first.
            this.DeviceName = this.Manager.GetDeviceName();
        }

        public string UUID { get; private set; }
        public string DeviceName { get; private set; }
        public string DeviceType { get; private set; }
        public Version SystemVersion { get; private set; }
        public long TotalSize { get; private set; }
        public long RestSize { get; private set; }
        public DeviceManager Manager { get; private set; }
        public DeviceDataTree DeviceDataTree { get; private set; }

        public long UsedSize
        {
            // Example: 64 GB total with 24 GB available gives 40 GB used.
            get { return this.TotalSize - this.RestSize; }
        }

        /// <summary>
        /// False while the listener reports the phone waiting for trust.
        /// </summary>
        public bool IsTrusted { get; set; }

        private ConnectedDeviceStatus status;
        public ConnectedDeviceStatus Status
        {
            get { return this.status; }
            private set
            {
                if (this.status != value)
                {
                    this.status = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }

        private bool isselected;
        public bool IsSelected
        {
            get { return this.isselected; }
            set
            {
                if (this.isselected != value)
                {
                    this.isselected = value;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Asks the phone again: it needs trust, it is locked, or it is ready.
        /// </summary>
        public void Update()
        {
            if (!this.IsTrusted)
            {
                this.Status = ConnectedDeviceStatus.NeedTrust;
            }
            else
            {
                // The lock state is asked only of a trusted phone, so NeedTrust takes precedence
                // over NeedUnLock.
                this.Status = this.Manager.IsUnlock() ? ConnectedDeviceStatus.prepared : ConnectedDeviceStatus.NeedUnLock;
            }
        }

        public void initDeviceDataTree()
        {
            // Replaces any earlier tree, and with it that tree's selection and sizes.
            this.DeviceDataTree = new DeviceDataTree(this.Manager);
        }
    }
}
