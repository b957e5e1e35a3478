// Stand-in for the native iOS device library's records: only the fields that DeviceService's
// wrappers read. The text fields point at null-terminated UTF-16 text.

/// <summary>
/// One phone's identity and capacities, read from its device.ini by Module1.GetDeviceInfo.
/// </summary>
public unsafe struct DeviceInfo
{
    public char* DeviceClass;
    public char* ProductType;
    public char* ProductVersion;
    public char* SerialNumber;
    public char* UniqueDeviceID;
    public char* ModelNumber;
    public char* BuildVersion;
    public char* HardwareModel;
    public char* BorderColor;
    public char* DeviceColor;
    public char* RegionInfo;
    public char* CPUArchitecture;
    public char* WiFiAddress;
    public char* BluetoothAddress;
    public char* PartitionType;
    public char* FirmwareVersion;
    public char* ActivationState;
    public char* ActivationStateAcknowledged;
    public char* BasebandVersion;
    public char* BasebandBootloaderVersion;
    public char* BasebandChipId;
    public char* BasebandGoldCertId;
    public char* IntegratedCircuitCardIdentity;
    public char* InternationalMobileEquipmentIdentity;
    public char* InternationalMobileSubscriberIdentity;
    public char* MLBSerialNumber;
    public char* MobileSubscriberCountryCode;
    public char* MobileSubscriberNetworkCode;
    public char* PasswordProtected;
    public char* PhoneNumber;
    public char* ProductionSOC;
    public char* ProtocolVersion;
    public char* SDIOProductInfo;
    public char* SIMStatus;
    public char* SoftwareBundleVersion;
    public char* SupportedDeviceFamilies;
    public char* SomebodySetTimeZone;
    public char* TimeIntervalSince1970;
    public char* TimeZone;
    public char* TimeZoneOffsetFromUTC;
    public char* UniqueChipID;
    public char* Uses24HourClock;
    public char* iTunesHasConnected;
    public long CurrentBatteryCapacity;
    public long FullChargeCapacity;
    public long DesignChargeCapacity;
    public long TotalDiskCapacity;
    public long TotalDataCapacity;
    public long TotalDataAvailable;
    public long TotalSystemAvailable;
    public long TotalSystemCapacity;
    public int BatteryIsCharging;
}

public unsafe struct AppListInfo_t
{
    public long app_size;
    public long document_size;
    public int icon_size;
    public byte* icon_data;
}

/// <summary>
/// One media file of a phone; type is its MediaKind.
/// </summary>
public struct tractInfo
{
    public int type;
    public long size;
    public int timelen;
    public long pid;
}

public unsafe struct Photos
{
    public int type;
    public long date_created;
    public long image_size;
    public int pid;
    public int thumbnail_size;
    public byte* thumbnail_data;
}

public struct PhotoAlbum
{
}

public enum IPhotoAlbumType
{
}

/// <summary>
/// The media kinds; each is a subfolder of the phone's folder, named as the member.
/// </summary>
public enum MediaKind
{
    MUSIC = 1,
    RINGTONE,
    BOOK
}

public enum DeviceState
{
    ENUM_DEVICE_STATE_NONE,
    ENUM_DEVICE_STATE_CONNECTED,
    ENUM_DEVICE_STATE_DISCONNECTED,
    ENUM_DEVICE_STATE_WAIT_TRUST,
    ENUM_DEVICE_STATE_DFU,
    ENUM_DEVICE_STATE_NOT_DFU,
    ENUM_DEVICE_STATE_RECOVERY,
    ENUM_DEVICE_STATE_NOT_RECOVERY
}

// Opaque native interfaces: DeviceService only holds pointers to them.
public struct IConnectListener { }
public struct IIanyManager { }
public struct IInfoManager { }
public struct IToolManager { }
public struct IIPhotoManager { }
public struct IMediaManager { }
public struct IFileManager { }
public struct IAppManager { }
public struct IBookManager { }
