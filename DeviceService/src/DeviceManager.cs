/*
 * Wraps a device handle behind calls into Module1 and tracks a recovery status for each data
 * category. Each progress poller takes an object that must be a ThreadArgs, which fits a
 * ParameterizedThreadStart. It rereads the counters, raises the matching progress event and logs,
 * until the counts match or the category's Stop method sets its status to EM_STOP. Stop methods
 * refuse once a category is EM_FINISH, except the iBooks one. Device queries throw while
 * m_deviceHandle is 0, so a handle must be assigned before they are called.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace DeviceService
{
    public partial class DeviceManager : IDisposable
    {
        /// <summary>
        /// Serializes IsFindMyiPhoneOpen, so only one thread at a time runs Module1.IsOpeniCloudEx
        /// on this instance.
        /// </summary>
        public Mutex CheckIsFindMyiPhoneMutex = new Mutex();
        public Mutex CheckiCloudMutex = new Mutex();
        /// <summary>
        /// Static, so it is shared by every DeviceManager instance rather than held per device.
        /// </summary>
        public static Mutex _mut = new Mutex();
        /// <summary>
        /// Each status field is written by its Stop method and, for contacts, notes, bookmarks and
        /// calendars, read by the matching poller to decide whether to keep looping.
        /// </summary>
        public RecoveryStatus ContactsRecoveryStatus;
        public RecoveryStatus NotesRecoveryStatus;
        public RecoveryStatus BookmarksRecoveryStatus;
        public RecoveryStatus CalendarsRecoveryStatus;
        public RecoveryStatus PhotosRecoveryStatus;
        public RecoveryStatus MediasRecoveryStatus;
        public RecoveryStatus iBookRecoveryStatus;
        /// <summary>
        /// Zero means no device; IsUnlock and IsFindMyiPhoneOpen throw rather than pass 0 to
        /// Module1.
        /// </summary>
        private int m_deviceHandle;
        private bool isBackuping;
        private bool isRecoverying;
        private double m_RecoveryProgress;
        /// <summary>
        /// Starts at -1 and is shared across all instances because it is static.
        /// </summary>
        private static int IOSInitResult = -1;
        public event ProgressChangedEventHander RecoveryMusicChangedEvent;
        public event ProgressChangedEventHander RecoveryVideoChangedEvent;
        public event ProgressChangedEventHander RecoveryPhotoChangedEvent;
        public event ProgressChangedEventHander RecoveryIBookChangedEvent;
        public event ProgressChangedEventHander RecoveryContactsChangedEvent;
        public event ProgressChangedEventHander RecoveryNotesChangedEvent;
        public event ProgressChangedEventHander RecoveryScheduleChangedEvent;
        public event ProgressChangedEventHander RecoverySafariBookMarkChangedEvent;
        private unsafe IIanyManager* m_ianyManager;
        private unsafe IInfoManager* m_infoManager;
        private unsafe IToolManager* m_toolManager;
        private unsafe IIPhotoManager* m_photoManager;
        private unsafe IMediaManager* m_mediaManager;
        private unsafe IFileManager* m_fileManager;
        private unsafe IAppManager* m_AppManager;
        private unsafe IBookManager* m_IBookManager;

        /// <summary>
        /// Starts with no native managers, no device handle, no backup or recovery running and
        /// progress at 0.
        /// </summary>
        public unsafe DeviceManager()
        {
            m_ianyManager = null;
            m_infoManager = null;
            m_toolManager = null;
            m_photoManager = null;
            m_mediaManager = null;
            m_fileManager = null;
            m_AppManager = null;
            m_IBookManager = null;
            m_deviceHandle = 0;
            isBackuping = false;
            isRecoverying = false;
            m_RecoveryProgress = 0d;
        }

        public unsafe bool IsUnlock()
        {
            if (this.m_deviceHandle == 0) throw new Exception("deviceHandle is null");
            // True only when Module1.WiredConnEx returns exactly 1; any other return value gives
            // false.
            return Module1.WiredConnEx(m_deviceHandle) == 1;
        }
 
        /// <summary>
        /// Static, so the caller supplies the handle; a zero handle throws, and true means
        /// Module1.WiredConnGetStatus returned 0.
        /// </summary>
        static public unsafe bool IsNormal(int deviceHandle)
        {
            if (deviceHandle == 0) throw new Exception("deviceHandle is null");
            return Module1.WiredConnGetStatus(deviceHandle) == 0;
        }



        public unsafe bool IsFindMyiPhoneOpen()
        {
            if (m_deviceHandle == 0) throw new Exception("deviceHandle is null");

            // The mutex is taken after the handle check, so a zero handle throws without acquiring
            // it.
            CheckIsFindMyiPhoneMutex.WaitOne();
            bool retVal = Module1.IsOpeniCloudEx(m_deviceHandle);
            CheckIsFindMyiPhoneMutex.ReleaseMutex();
            return retVal;
        }

        public bool BackupPhoneData(string localPath, ValueType options, string UUID)
        {
            // Passes all three arguments unchanged to BackupDataByWay1 and returns its result.
            return BackupDataByWay1(localPath, options, UUID);
        }

        public bool RecoreryPhoneData(string localPath, string SourceUUID, string TargetUUID, string password, int iFunction)
        {
            // Forwards the path, both UUIDs and the password to RecoveryPhoneDataByWay3 and
            // returns its result.
            return RecoveryPhoneDataByWay3(localPath, SourceUUID, TargetUUID, password);
        }

        static public void GetRecoveryContactsProgress(Object Param)
        {
            // The cast throws InvalidCastException if Param is not a ThreadArgs; pThis must
            // reference the manager whose status is polled.
            ThreadArgs ta = (ThreadArgs)Param;

            // If the status is already EM_STOP, nothing is reported at all; otherwise at least one
            // report is sent before the stop flag is checked again.
            if (ta.pThis.ContactsRecoveryStatus != RecoveryStatus.EM_STOP)
            {
                do
                {
                    ProgressChangedArgs args = new ProgressChangedArgs();
                    // Unboxes CurrentCount, so it must hold a boxed int; it is reread on every
                    // pass, so a producer that replaces the field is seen on the next report.
                    args.CurrentCount = (int)ta.CurrentCount;
                    args.TotalCount = ta.TotalCount;
                    if (ta.pThis.RecoveryContactsChangedEvent != null)
                    {
                        // The sender passed is the boxed integer 0, not this manager.
                        ta.pThis.RecoveryContactsChangedEvent(0, args);
                    }

                    Logger.GetInstance().logMessage(String.Format("RecoveryContacts(ContactsCurrentCount:{0})", args.CurrentCount));

                    // Equality ends the loop: with TotalCount 0 and CurrentCount 0, one report is
                    // sent and the loop exits. A count that passes TotalCount without equalling it
                    // keeps looping until the status becomes EM_STOP.
                    if (args.CurrentCount == args.TotalCount)
                        break;
                    // Pauses between reports so the status and counters are polled, not spun on.
                    Module1.Sleep(500);
                } while (ta.pThis.ContactsRecoveryStatus != RecoveryStatus.EM_STOP);
            }
        }

        public bool StopRecoveryContacts()
        {
            // A finished recovery cannot be stopped; the caller gets false and the status stays
            // EM_FINISH.
            if (this.ContactsRecoveryStatus == RecoveryStatus.EM_FINISH)
            {
                return false;
            }
            // Setting EM_STOP makes GetRecoveryContactsProgress leave its loop after its current
            // pass.
            this.ContactsRecoveryStatus = RecoveryStatus.EM_STOP;
            return true;
        }

        public int CheckRecoveryContacts()
        {
            // Returns 0 without reading any state.
            return 0;
        }

        /// <summary>
        /// Same polling scheme as GetRecoveryContactsProgress, driven by NotesRecoveryStatus and
        /// raising RecoveryNotesChangedEvent.
        /// </summary>
        static public void GetRecoveryNotesProgress(Object Param)
        {
            ThreadArgs ta = (ThreadArgs)Param;

            if (ta.pThis.NotesRecoveryStatus != RecoveryStatus.EM_STOP)
            {
                do
                {
                    ProgressChangedArgs args = new ProgressChangedArgs();
                    args.CurrentCount = (int)ta.CurrentCount;
                    args.TotalCount = ta.TotalCount;
                    if (ta.pThis.RecoveryNotesChangedEvent != null)
                    {
                        ta.pThis.RecoveryNotesChangedEvent(0, args);
                    }

                    Logger.GetInstance().logMessage(String.Format("RecoveryContacts(NotesCurrentCount:{0})", args.CurrentCount));

                    if (args.CurrentCount == args.TotalCount)
                        break;
                    Module1.Sleep(500);
                } while (ta.pThis.NotesRecoveryStatus != RecoveryStatus.EM_STOP);
            }
        }

        public bool StopRecoveryNotes()
        {
            if (this.NotesRecoveryStatus == RecoveryStatus.EM_FINISH)
            {
                return false;
            }
            this.NotesRecoveryStatus = RecoveryStatus.EM_STOP;
            return true;
        }

        public int CheckRecoveryNotes()
        {
          return 0;
        }

        /// <summary>
        /// Same polling scheme, driven by BookmarksRecoveryStatus and raising
        /// RecoverySafariBookMarkChangedEvent.
        /// </summary>
        static public void GetRecoveryBookmarksProgress(Object Param)
        {
            ThreadArgs ta = (ThreadArgs)Param;

            if (ta.pThis.BookmarksRecoveryStatus != RecoveryStatus.EM_STOP)
            {
                do
                {
                    ProgressChangedArgs args = new ProgressChangedArgs();
                    args.CurrentCount = (int)ta.CurrentCount;
                    args.TotalCount = ta.TotalCount;
                    if (ta.pThis.RecoverySafariBookMarkChangedEvent != null)
                    {
                        ta.pThis.RecoverySafariBookMarkChangedEvent(0, args);
                    }

                    Logger.GetInstance().logMessage(String.Format("RecoveryContacts(BookmarksCurrentCount:{0})", args.CurrentCount));

                    if (args.CurrentCount == args.TotalCount)
                        break;
                    Module1.Sleep(500);
                } while (ta.pThis.BookmarksRecoveryStatus != RecoveryStatus.EM_STOP);
            }
        }

        public bool StopRecoveryBookmarks()
        {
            if (this.BookmarksRecoveryStatus == RecoveryStatus.EM_FINISH)
            {
                return false;
            }
            this.BookmarksRecoveryStatus = RecoveryStatus.EM_STOP;
            return true;
        }

        public int CheckRecoveryBookmarks()
        {
            return 0;
        }


        /// <summary>
        /// Same polling scheme, driven by CalendarsRecoveryStatus and raising
        /// RecoveryScheduleChangedEvent.
        /// </summary>
        static public void GetRecoveryCalendarsProgress(Object Param)
        {
            ThreadArgs ta = (ThreadArgs)Param;

            if (ta.pThis.CalendarsRecoveryStatus != RecoveryStatus.EM_STOP)
            {
                do
                {
                    ProgressChangedArgs args = new ProgressChangedArgs();
                    args.CurrentCount = (int)ta.CurrentCount;
                    args.TotalCount = ta.TotalCount;
                    if (ta.pThis.RecoveryScheduleChangedEvent != null)
                    {
                        ta.pThis.RecoveryScheduleChangedEvent(0, args);
                    }

                    Logger.GetInstance().logMessage(String.Format("RecoverySchedule(CalendarsCurrentCount:{0})", args.CurrentCount));

                    if (args.CurrentCount == args.TotalCount)
                        break;
                    Module1.Sleep(500);
                } while (ta.pThis.CalendarsRecoveryStatus != RecoveryStatus.EM_STOP);
            }
        }

        public bool StopRecoveryCalendars()
        {

            if (this.CalendarsRecoveryStatus == RecoveryStatus.EM_FINISH)
            {
                return false;
            }
            this.CalendarsRecoveryStatus = RecoveryStatus.EM_STOP;
            return true;
        }

        public int CheckRecoveryCalendars()
        {
            return 0;
        }


        public bool GetAllVoiceNotes()
        {
            return false;
        }

        /// <summary>
        /// Like the other Stop methods, it returns false and changes nothing once the status is
        /// EM_FINISH.
        /// </summary>
        public bool StopRecoveryPhotos()
        {
            if (this.PhotosRecoveryStatus == RecoveryStatus.EM_FINISH)
            {
                return false;
            }
            this.PhotosRecoveryStatus = RecoveryStatus.EM_STOP;
            return true;
        }

        public int CheckRecoveryPhotos()
        {
            return 0;
        }

        public bool StopRecoveryMedias()
        {
            if (this.MediasRecoveryStatus == RecoveryStatus.EM_FINISH)
            {
                return false;
            }
            this.MediasRecoveryStatus = RecoveryStatus.EM_STOP;
            return true;
        }

        public int CheckRecoveryMedias()
        {
            return 0;

        }

        /// <summary>
        /// Unlike the other Stop methods, it has no EM_FINISH check, so it always sets EM_STOP and
        /// returns true.
        /// </summary>
        public bool StopRecoveryiBooks()
        {
            this.iBookRecoveryStatus = RecoveryStatus.EM_STOP;
            return true;
        }

        public int CheckRecoveryiBooks()
        {
            return 0;
        }

        public bool GetAllRingtones()
        {
            return true;
        }

        /// <summary>
        /// Forwards an externally produced photo progress report to RecoveryPhotoChangedEvent,
        /// keeping the caller's sender; if there are no subscribers, nothing happens.
        /// </summary>
        public void RaisePhotoProgressEvent(object sender, ProgressChangedArgs arg)
        {
            if (this.RecoveryPhotoChangedEvent != null)
            {
                this.RecoveryPhotoChangedEvent(sender, arg);
            }
        }

        /// <summary>
        /// Replaces each of the nine characters Windows forbids in file names with an underscore,
        /// e.g. "a:b?c" becomes "a_b_c". A null argument throws NullReferenceException at the first
        /// Replace.
        /// </summary>
        private string ClearLocalFileName(string LocalFileName)
        {
            LocalFileName = LocalFileName.Replace('"', '_');
            LocalFileName = LocalFileName.Replace('\\', '_');
            LocalFileName = LocalFileName.Replace('/', '_');
            LocalFileName = LocalFileName.Replace(':', '_');
            LocalFileName = LocalFileName.Replace('?', '_');
            LocalFileName = LocalFileName.Replace('<', '_');
            LocalFileName = LocalFileName.Replace('>', '_');
            LocalFileName = LocalFileName.Replace('|', '_');
            LocalFileName = LocalFileName.Replace('*', '_');

            return LocalFileName;
        }

        /// <summary>
        /// Does nothing here; a derived class can override it to release resources.
        /// </summary>
        protected virtual void Dispose(bool bFinalizing)
        {
        }

        public void Dispose()
        {
            
            // Calls the virtual overload with true, then tells the GC to skip finalization for
            // this object.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
