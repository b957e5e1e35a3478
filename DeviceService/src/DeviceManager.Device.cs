using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DeviceService
{
    public partial class DeviceManager
    {
        /// <summary>
        /// A manager for the phone behind this handle, as DevicesListenerService reports it.
        /// </summary>
        public DeviceManager(int deviceHandle)
            : this()
        {
            m_deviceHandle = deviceHandle;
        }

        /// <summary>
        /// Whether the phone's cloud sync is on for this kind of data. Serialized like
        /// IsFindMyiPhoneOpen, through CheckiCloudMutex.
        /// </summary>
        public bool IsICloudOpen(ICloudOpenType type)
        {
            if (m_deviceHandle == 0) throw new Exception("deviceHandle is null");

            CheckiCloudMutex.WaitOne();
            bool retVal = Module1.IsiCloudSyncOpen(m_deviceHandle, type.ToString());
            CheckiCloudMutex.ReleaseMutex();
            return retVal;
        }

        public bool IsHasBackupPassword()
        {
            if (m_deviceHandle == 0) throw new Exception("deviceHandle is null");
            return Module1.HasBackupPassword(m_deviceHandle);
        }

        /// <summary>
        /// 0 when the helper app that photos need is installed and ready on the phone.
        /// </summary>
        public int CheckiCareFoneApp()
        {
            if (m_deviceHandle == 0) throw new Exception("deviceHandle is null");
            return Module1.CheckHelperApp(m_deviceHandle);
        }

        public string GetDeviceName()
        {
            return Module1.GetDeviceName(m_deviceHandle);
        }

        /// <summary>
        /// Bytes of the phone's data that these BackupOptions flags name; 0 means all of it.
        /// </summary>
        public long GetDataSize(UInt32 options)
        {
            return Module1.GetDataSize(m_deviceHandle, GetCategories(options));
        }

        /// <summary>
        /// The phone's music, ringtones and books; MediaType tells which.
        /// </summary>
        public unsafe List<MediaInfoWrapper> GetAllMedias()
        {
            int count;
            tractInfo* medias = Module1.GetAllMedias(m_deviceHandle, out count);
            List<MediaInfoWrapper> list = new List<MediaInfoWrapper>();
            for (int i = 0; i < count; i++)
            {
                MediaInfoWrapper media = new MediaInfoWrapper();
                media.TractInfo = medias + i;
                list.Add(media);
            }
            return list;
        }

        /// <summary>
        /// Backs the categories up under localPath\UUID. Only this phone's UUID, and only while
        /// it is unlocked and trusted.
        /// </summary>
        private bool BackupDataByWay1(string localPath, ValueType options, string UUID)
        {
            if (!IsUnlock() || GetUniqueDeviceID() != UUID)
            {
                return false;
            }
            return Module1.Backup(m_deviceHandle, Path.Combine(localPath, UUID), GetCategories(Convert.ToUInt32(options)));
        }

        /// <summary>
        /// Restores the backup under localPath\SourceUUID into this phone, which must be the
        /// target. On success every category counts as finished.
        /// </summary>
        private bool RecoveryPhoneDataByWay3(string localPath, string SourceUUID, string TargetUUID, string password)
        {
            if (!IsUnlock() || GetUniqueDeviceID() != TargetUUID)
            {
                return false;
            }
            if (!Module1.Restore(m_deviceHandle, Path.Combine(localPath, SourceUUID), password))
            {
                return false;
            }
            ContactsRecoveryStatus = NotesRecoveryStatus = BookmarksRecoveryStatus = CalendarsRecoveryStatus = RecoveryStatus.EM_FINISH;
            PhotosRecoveryStatus = MediasRecoveryStatus = iBookRecoveryStatus = RecoveryStatus.EM_FINISH;
            return true;
        }

        /// <summary>
        /// Puts the source phone's medias of this kind into this phone, beside its own. Only while
        /// this phone is unlocked and trusted; on success the kind's recovery status is finished.
        /// </summary>
        public bool RecoveryMedias(DeviceManager source, MediaKind kind)
        {
            if (!IsUnlock() || !Module1.CopyMedias(source.m_deviceHandle, m_deviceHandle, kind))
            {
                return false;
            }
            if (kind == MediaKind.BOOK)
            {
                iBookRecoveryStatus = RecoveryStatus.EM_FINISH;
            }
            else
            {
                MediasRecoveryStatus = RecoveryStatus.EM_FINISH;
            }
            return true;
        }

        private string GetUniqueDeviceID()
        {
            using (DeviceInfoWrapper info = new DeviceInfoWrapper())
            {
                unsafe
                {
                    info.deviceInfo = Module1.GetDeviceInfo(m_deviceHandle);
                }
                return info.UniqueDeviceID;
            }
        }

        /// <summary>
        /// The phone's data folder names for these flags, each the BackupOptions field less
        /// BACKUP_; null for BACKUP_SELECT_ALL.
        /// </summary>
        private static string[] GetCategories(UInt32 options)
        {
            if (options == BackupOptions.BACKUP_SELECT_ALL)
            {
                return null;
            }
            return typeof(BackupOptions).GetFields()
                .Where(f => f.Name != "BACKUP_SELECT_ALL" && (options & (UInt32)f.GetValue(null)) != 0)
                .Select(f => f.Name.Substring("BACKUP_".Length)).ToArray();
        }
    }
}
