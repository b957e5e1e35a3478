/*
 * Checks the device listener and DeviceManager against phones that exist as folders written by
 * TestPhones. Each test writes a phone's device.ini and data files, then waits through Await for
 * the listener event that carries that UUID and state. It then builds a DeviceManager from the
 * reported handle and checks backups, restores, media copies, progress polling, sizes or the log
 * by listing files with Files. All tests share the one listener started in the static constructor,
 * and each phone has its own UUID, so the UUID filter in each handler keeps apart events from
 * different tests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceService;
using DeviceDataTransfer.Tests;
using Xunit;

namespace DeviceService.Tests
{
    /// <summary>
    /// Each test plugs its phones in (TestPhones) and hears of them through the one
    /// DevicesListenerService of the process.
    /// </summary>
    public class DeviceServiceTests
    {
        /// <summary>
        /// Runs once, before the class is first used, so the listener is already running when any
        /// test writes a phone and Await waits on its events.
        /// </summary>
        static DeviceServiceTests()
        {
            DevicesListenerService.GetInstance().StartListen();
        }

        /// <summary>
        /// Runs act and waits for the listener to report this phone in this state.
        /// </summary>
        private static DeviceModeChangedArgs Await(string uuid, DeviceState state, Action act)
        {
            // The handler may run on the listener's thread, so matches go through a
            // BlockingCollection. The test thread can then block on it with a timeout. Events for
            // other UUIDs or other states are dropped.
            BlockingCollection<DeviceModeChangedArgs> heard = new BlockingCollection<DeviceModeChangedArgs>();
            DeviceModeChangedEventHander handler = (sender, args) =>
            {
                if (args.DeviceUUID == uuid && (DeviceState)args.Mode == state)
                    heard.Add(args);
            };
            // The handler is added before act runs, so an event raised while act is still writing
            // the phone is caught.
            DevicesListenerService.GetInstance().DeviceModeChangedEvent += handler;
            try
            {
                act();
                DeviceModeChangedArgs found;
                // Waits up to 10000 ms for the first match and fails with a message naming the
                // state and UUID if none comes. Any later matches are left in the collection and
                // discarded.
                Assert.True(heard.TryTake(out found, 10000), state + " of " + uuid + " was not reported");
                return found;
            }
            finally
            {
                // Removing the handler in finally, even when the assertion throws, keeps handlers
                // from piling up on the shared listener across tests.
                DevicesListenerService.GetInstance().DeviceModeChangedEvent -= handler;
            }
        }

        /// <summary>
        /// Plugs a phone in and gives the manager of its reported handle.
        /// </summary>
        private static DeviceManager Connect(string uuid, string ini, params string[] files)
        {
            // The handle from the CONNECTED event is cast to int because DeviceManager is built
            // from an int handle.
            DeviceModeChangedArgs args = Await(uuid, DeviceState.ENUM_DEVICE_STATE_CONNECTED, () => TestPhones.Write(uuid, ini, files));
            return new DeviceManager((int)args.DeviceHandle);
        }

        private static string[] Files(string folder)
        {
            // Relative paths sorted ordinally give a fixed order for array comparisons. Uppercase
            // sorts before lowercase, so "Manifest.ini" comes after "CONTACTS/..." and
            // "device.ini" comes last.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ListenerReportsConnectTrustDisconnectAndSkipsRecovery()
        {
            Assert.True(DevicesListenerService.GetInstance().isListen());
            // This handler is never removed. It records any event for the phone written with
            // Status=3, which the test expects never to be reported.
            List<DeviceModeChangedArgs> recovery = new List<DeviceModeChangedArgs>();
            DevicesListenerService.GetInstance().DeviceModeChangedEvent += (sender, args) =>
            {
                if (args.DeviceUUID == "listen-recovery")
                    recovery.Add(args);
            };
            // The Status=3 phone is written before every Await, so the closing Assert.Empty covers
            // the whole span of the test's waits.
            TestPhones.Write("listen-recovery", "Status=3\n");

            DeviceModeChangedArgs connected = Await("listen-1", DeviceState.ENUM_DEVICE_STATE_CONNECTED,
                () => TestPhones.Write("listen-1", "ProductType=iPhone9,3\nProductVersion=10.3.3\nTotalDataCapacity=64000\n"));
            Assert.NotEqual(0, (int)connected.DeviceHandle);
            Assert.Equal("iPhone9,3", connected.Device.ProductType);
            Assert.Equal("10.3.3", connected.Device.ProductVersion);
            Assert.Equal(64000, connected.Device.TotalDataCapacity);
            // Reads the native record for the connected handle and disposes it. The test needs
            // only that these calls complete without throwing.
            using (DeviceInfoWrapper record = new DeviceInfoWrapper())
            {
                unsafe { record.deviceInfo = Module1.GetDeviceInfo((int)connected.DeviceHandle); }
                record.Dispose();
            }

            // Deleting the phone's folder recursively is what unplugs it. The disconnect event
            // must carry the same handle as the connect event.
            DeviceModeChangedArgs gone = Await("listen-1", DeviceState.ENUM_DEVICE_STATE_DISCONNECTED,
                () => Directory.Delete(Path.Combine(TestPhones.Root, "listen-1"), true));
            Assert.Equal(connected.DeviceHandle, gone.DeviceHandle);

            // Trusted=0 first gives WAIT_TRUST. Appending Trusted=1 to the same device.ini must
            // then bring a CONNECTED event for the same UUID.
            Await("listen-2", DeviceState.ENUM_DEVICE_STATE_WAIT_TRUST, () => TestPhones.Write("listen-2", "Trusted=0\n"));
            Await("listen-2", DeviceState.ENUM_DEVICE_STATE_CONNECTED,
                () => File.AppendAllText(Path.Combine(TestPhones.Root, "listen-2", "device.ini"), "Trusted=1\n"));
            Assert.Empty(recovery);
        }

        [Fact]
        public void ChecksAnswerFromThePhoneAndThrowWithoutHandle()
        {
            // These answers come from device.ini. Unlocked=0 makes IsUnlock false. NoteTable
            // appears in the iCloud list, so it reads as open, while WebHistoryTable does not.
            // HelperApp=0 gives a nonzero check result.
            DeviceManager locked = Connect("checks-1", "Unlocked=0\nFindMyiPhone=1\niCloud=ContactTable, NoteTable\nBackupPassword=pw\nHelperApp=0\n");
            Assert.False(locked.IsUnlock());
            Assert.True(locked.IsFindMyiPhoneOpen());
            Assert.True(locked.IsICloudOpen(ICloudOpenType.NoteTable));
            Assert.False(locked.IsICloudOpen(ICloudOpenType.WebHistoryTable));
            Assert.True(locked.IsHasBackupPassword());
            Assert.NotEqual(0, locked.CheckiCareFoneApp());

            // Without those keys the phone reads as unlocked, with every option off and the helper
            // check at 0. Status=0 makes IsNormal true for its handle.
            DeviceModeChangedArgs args = Await("checks-2", DeviceState.ENUM_DEVICE_STATE_CONNECTED, () => TestPhones.Write("checks-2", "HelperApp=1\nStatus=0\n"));
            DeviceManager ready = new DeviceManager((int)args.DeviceHandle);
            Assert.True(ready.IsUnlock());
            Assert.True(DeviceManager.IsNormal((int)args.DeviceHandle));
            Assert.False(ready.IsFindMyiPhoneOpen());
            Assert.False(ready.IsICloudOpen(ICloudOpenType.ContactTable));
            Assert.False(ready.IsHasBackupPassword());
            Assert.Equal(0, ready.CheckiCareFoneApp());

            // A manager made without a handle, like handle 0 for IsNormal, must throw from every
            // check. Assert.Throws requires exactly Exception, not a subclass.
            DeviceManager none = new DeviceManager();
            Assert.Throws<Exception>(() => none.IsUnlock());
            Assert.Throws<Exception>(() => DeviceManager.IsNormal(0));
            Assert.Throws<Exception>(() => none.IsFindMyiPhoneOpen());
            Assert.Throws<Exception>(() => none.IsICloudOpen(ICloudOpenType.CalendarTable));
            Assert.Throws<Exception>(() => none.IsHasBackupPassword());
            Assert.Throws<Exception>(() => none.CheckiCareFoneApp());
        }

        [Fact]
        public void BackupCopiesTheNamedCategoriesOfThisUnlockedPhone()
        {
            // Backups go to a fresh folder beside the phones root, so runs do not see each other's
            // results.
            string backups = Path.Combine(TestPhones.Root, "..", "backup-" + Guid.NewGuid().ToString("N"));
            DeviceManager source = Connect("backup-1", "", "CONTACTS/a.vcf", "MESSAGES/m.txt", "CAMERA_ROLL/p.jpg");

            // Only the CONTACTS and MESSAGES folders are copied, and Manifest.ini is added.
            // CAMERA_ROLL stays out because its flag is not set.
            Assert.True(source.BackupPhoneData(backups, BackupOptions.BACKUP_CONTACTS | BackupOptions.BACKUP_MESSAGES, "backup-1"));
            Assert.Equal(new[] { "CONTACTS/a.vcf", "MESSAGES/m.txt", "Manifest.ini" }, Files(Path.Combine(backups, "backup-1")));

            // A second backup into the same folder with every flag set adds CAMERA_ROLL to what is
            // already there.
            Assert.True(source.BackupPhoneData(backups, BackupOptions.BACKUP_SELECT_ALL, "backup-1"));
            Assert.Equal(new[] { "CAMERA_ROLL/p.jpg", "CONTACTS/a.vcf", "MESSAGES/m.txt", "Manifest.ini" }, Files(Path.Combine(backups, "backup-1")));

            // A UUID that is not this manager's phone makes the backup fail. A locked phone also
            // fails, and no folder is created for it.
            Assert.False(source.BackupPhoneData(backups, BackupOptions.BACKUP_SELECT_ALL, "another-phone"));
            DeviceManager locked = Connect("backup-2", "Unlocked=0\n", "CONTACTS/b.vcf");
            Assert.False(locked.BackupPhoneData(backups, BackupOptions.BACKUP_SELECT_ALL, "backup-2"));
            Assert.False(Directory.Exists(Path.Combine(backups, "backup-2")));
        }

        [Fact]
        public void RestorePutsTheBackupIntoTheDestinationBehindItsPassword()
        {
            string backups = Path.Combine(TestPhones.Root, "..", "restore-" + Guid.NewGuid().ToString("N"));
            // The source has a backup password, and its backup holds only CONTACTS, so a restore
            // can only bring contacts.
            DeviceManager source = Connect("restore-src", "BackupPassword=secret\n", "CONTACTS/a.vcf", "NOTES/n.txt");
            DeviceManager destination = Connect("restore-dst", "", "CONTACTS/old.vcf", "MUSIC/s.mp3");
            Assert.True(source.BackupPhoneData(backups, BackupOptions.BACKUP_CONTACTS, "restore-src"));
            string[] before = Files(Path.Combine(TestPhones.Root, "restore-dst"));

            // A wrong password returns false and leaves the destination's files exactly as they
            // were. Stopping contacts recovery afterwards still returns true.
            Assert.False(destination.RecoreryPhoneData(backups, "restore-src", "restore-dst", "wrong", 0));
            Assert.Equal(before, Files(Path.Combine(TestPhones.Root, "restore-dst")));
            Assert.True(destination.StopRecoveryContacts());

            // With the right password, the destination's CONTACTS folder ends up holding only the
            // backup's file, and old.vcf is gone. MUSIC, which is not in the backup, stays
            // untouched.
            Assert.True(destination.RecoreryPhoneData(backups, "restore-src", "restore-dst", "secret", 0));
            Assert.Equal(new[] { "CONTACTS/a.vcf", "MUSIC/s.mp3", "device.ini" }, Files(Path.Combine(TestPhones.Root, "restore-dst")));
            // Once the restore has finished, stopping returns false. Restoring through the
            // source's own manager fails.
            Assert.False(destination.StopRecoveryContacts());
            Assert.False(source.RecoreryPhoneData(backups, "restore-src", "restore-dst", "secret", 0));
        }

        [Fact]
        public void RecoveryMediasPutsOneKindBesideTheDestinationsFilesWhileUnlocked()
        {
            DeviceManager source = Connect("medias-src", "", "MUSIC/a.mp3", "RINGTONE/r.m4r", "BOOK/b.epub");
            DeviceManager destination = Connect("medias-dst", "", "MUSIC/own.mp3", "CONTACTS/c.vcf");

            // Only the MUSIC kind is copied, and it is added beside the destination's own music
            // file. RINGTONE and BOOK are not copied, and the status becomes EM_FINISH.
            Assert.True(destination.RecoveryMedias(source, MediaKind.MUSIC));
            Assert.Equal(new[] { "CONTACTS/c.vcf", "MUSIC/a.mp3", "MUSIC/own.mp3", "device.ini" }, Files(Path.Combine(TestPhones.Root, "medias-dst")));
            Assert.Equal(RecoveryStatus.EM_FINISH, destination.MediasRecoveryStatus);
            // A source manager without a handle makes the copy fail.
            Assert.False(destination.RecoveryMedias(new DeviceManager(), MediaKind.BOOK));

            DeviceManager locked = Connect("medias-locked", "Unlocked=0\n", "MUSIC/own.mp3");
            string[] before = Files(Path.Combine(TestPhones.Root, "medias-locked"));
            // A locked destination refuses the copy and keeps its files unchanged.
            Assert.False(locked.RecoveryMedias(source, MediaKind.MUSIC));
            Assert.Equal(before, Files(Path.Combine(TestPhones.Root, "medias-locked")));
        }

        [Fact]
        public void RecoveryProgressReportsUntilCountReachedOrStopped()
        {
            DeviceManager manager = new DeviceManager();
            // Each row covers one category: how to subscribe, the static progress method run as a
            // thread start, its stop call, and how to mark its status finished.
            var categories = new (Action<DeviceManager, ProgressChangedEventHander> subscribe, Action<object> progress, Func<bool> stop, Action finish)[]
            {
                ((m, h) => m.RecoveryContactsChangedEvent += h, DeviceManager.GetRecoveryContactsProgress, manager.StopRecoveryContacts, () => manager.ContactsRecoveryStatus = RecoveryStatus.EM_FINISH),
                ((m, h) => m.RecoveryNotesChangedEvent += h, DeviceManager.GetRecoveryNotesProgress, manager.StopRecoveryNotes, () => manager.NotesRecoveryStatus = RecoveryStatus.EM_FINISH),
                ((m, h) => m.RecoverySafariBookMarkChangedEvent += h, DeviceManager.GetRecoveryBookmarksProgress, manager.StopRecoveryBookmarks, () => manager.BookmarksRecoveryStatus = RecoveryStatus.EM_FINISH),
                ((m, h) => m.RecoveryScheduleChangedEvent += h, DeviceManager.GetRecoveryCalendarsProgress, manager.StopRecoveryCalendars, () => manager.CalendarsRecoveryStatus = RecoveryStatus.EM_FINISH),
            };
            foreach (var category in categories)
            {
                ConcurrentQueue<int> counts = new ConcurrentQueue<int>();
                category.subscribe(manager, (sender, args) => counts.Enqueue(args.CurrentCount));
                // The poller and the test share this ThreadArgs. Raising CurrentCount from the
                // test is what lets the poller reach TotalCount.
                ThreadArgs ta = new ThreadArgs { pThis = manager, CurrentCount = 1, TotalCount = 2 };
                Thread poller = new Thread(new ParameterizedThreadStart(category.progress));
                poller.Start(ta);
                // The test waits for the first report so the poller is known to be running.
                // Setting the count to 2 of 2 must then end it, with 2 as the last reported count.
                while (counts.IsEmpty)
                    Thread.Sleep(10);
                ta.CurrentCount = 2;
                Assert.True(poller.Join(5000));
                Assert.Equal(2, counts.Last());

                poller = new Thread(new ParameterizedThreadStart(category.progress));
                // A run at 0 of 9 never reaches its total. The stop call must return true and end
                // the poller within 5 s.
                poller.Start(new ThreadArgs { pThis = manager, CurrentCount = 0, TotalCount = 9 });
                Assert.True(category.stop());
                Assert.True(poller.Join(5000));
                // After the status is set to finished, stopping returns false.
                category.finish();
                Assert.False(category.stop());
            }
        }

        [Fact]
        public void NameSizesAndMediasComeFromThePhoneAndTheLogKeepsTheReports()
        {
            // TestPhones.Write fills each data file with its own relative path, so a file's size
            // is the length of that path. For example, "CONTACTS/a.vcf" holds 14 bytes.
            DeviceManager phone = Connect("data-1", "DeviceName=Anna's iPhone\n", "CONTACTS/a.vcf", "MESSAGES/m.txt", "MUSIC/s.mp3", "MUSIC/t.mp3", "BOOK/b.epub");

            Assert.Equal("Anna's iPhone", phone.GetDeviceName());
            Assert.Equal("CONTACTS/a.vcf".Length, phone.GetDataSize(BackupOptions.BACKUP_CONTACTS));
            Assert.Equal("CONTACTS/a.vcf".Length + "MESSAGES/m.txt".Length, phone.GetDataSize(BackupOptions.BACKUP_CONTACTS | BackupOptions.BACKUP_MESSAGES));
            // Selecting every category adds up all the phone's files except device.ini.
            Assert.Equal(Files(Path.Combine(TestPhones.Root, "data-1")).Where(f => f != "device.ini").Sum(f => f.Length), phone.GetDataSize(BackupOptions.BACKUP_SELECT_ALL));

            List<MediaInfoWrapper> medias = phone.GetAllMedias();
            Assert.Equal(new[] { (int)MediaKind.MUSIC, (int)MediaKind.MUSIC, (int)MediaKind.BOOK }, medias.Select(m => m.MediaType).OrderBy(t => t));
            // The first media reported is "MUSIC/s.mp3", so its size is 11.
            Assert.Equal("MUSIC/s.mp3".Length, medias.First().Size);

            Logger.GetInstance().logMessage("test line");
            // The log file sits in the application's base directory. It must hold the listener's
            // earlier connect report for this phone as well as the line just written.
            string log = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DeviceDataTransferDLL.log"));
            Assert.Contains("UUID:data-1", log);
            Assert.Contains("test line", log);
        }
    }
}
