/*
 * Tests the shared device list and the data tree against phone folders that a background watcher
 * polls. Each test writes a phone folder through TestPhones and then polls ConnectedDeviceList
 * until the watcher's reports have reached it, since they arrive off the test's thread. Later
 * steps rewrite or delete a folder to drive trust, unlock and unplug. The tree tests read sizes
 * and selection rules from a fully prepared phone. The list is one shared instance, so each phone
 * has a distinct uuid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceDataTransfer.Models;
using DeviceService;
using Xunit;

namespace DeviceDataTransfer.Tests
{
    /// <summary>
    /// The program's ConnectedDeviceList hears of the tests' phones through the listener it starts.
    /// </summary>
    public class ModelsTests
    {
        /// <summary>
        /// Waits until the list, after one of its changes, holds what the check wants.
        /// </summary>
        private static ConnectedDeviceInfo AwaitList(string uuid, Func<ConnectedDeviceInfo, bool> check)
        {
            // This checks up to 200 times, 50 ms apart (about ten seconds), which leaves room for
            // the watcher's 250 ms polls. The check receives null while the phone is not listed,
            // so it must handle null unless the phone is already there.
            for (int i = 0; i < 200 && !check(ConnectedDeviceList.GetInstance().Query(uuid)); i++)
            {
                Thread.Sleep(50);
            }
            // The list is queried once more so that a timeout still ends in an assert naming the
            // uuid, rather than passing silently.
            ConnectedDeviceInfo device = ConnectedDeviceList.GetInstance().Query(uuid);
            Assert.True(check(device), "the list did not change as expected for " + uuid);
            return device;
        }

        private static ConnectedDeviceInfo Connect(string uuid, string ini, params string[] files)
        {
            TestPhones.Write(uuid, ini, files);
            // An ini without Trusted or Unlocked keys counts as trusted and unlocked, so even an
            // empty ini is expected to reach prepared.
            return AwaitList(uuid, d => d != null && d.Status == ConnectedDeviceStatus.prepared);
        }

        [Fact]
        public void ListFollowsPhoneThroughTrustUnlockAndUnplug()
        {
            int changes = 0;
            // The counter is bumped atomically because the list may raise its event from another
            // thread. The handler stays attached to the shared list after the test ends.
            ConnectedDeviceList.GetInstance().DeviceListChangedEvent += sender => Interlocked.Increment(ref changes);
            // Trusted=0 makes the watcher report the phone as waiting for trust, hence NeedTrust.
            // UsedSize is capacity less available: 1000 - 300 = 700.
            TestPhones.Write("list-1", "DeviceName=Anna's iPhone\nProductType=iPhone9,3\nTrusted=0\nUnlocked=0\nTotalDataCapacity=1000\nTotalDataAvailable=300\n");
            ConnectedDeviceInfo device = AwaitList("list-1", d => d != null && d.Status == ConnectedDeviceStatus.NeedTrust);
            Assert.Equal("Anna's iPhone", device.DeviceName);
            Assert.Equal("iPhone9,3", device.DeviceType);
            Assert.Equal(700, device.UsedSize);
            Assert.True(changes > 0);

            // Rewriting device.ini keeps the folder, so the watcher reports the same handle again
            // with its new state. Trusted=1 with Unlocked=0 is expected to read as NeedUnLock. The
            // check skips null because the phone is already listed.
            TestPhones.Write("list-1", "Trusted=1\nUnlocked=0\n");
            AwaitList("list-1", d => d.Status == ConnectedDeviceStatus.NeedUnLock);
            TestPhones.Write("list-1", "Trusted=1\nUnlocked=1\n");
            // Assert.Same shows that the list updates the existing entry rather than replacing it
            // when the phone's state changes.
            Assert.Same(device, AwaitList("list-1", d => d.Status == ConnectedDeviceStatus.prepared));
            Assert.Contains(device, ConnectedDeviceList.GetInstance().QueryAll());

            // A nonzero Status makes the watcher report recovery mode, and the list is expected
            // never to hold that phone.
            TestPhones.Write("list-recovery", "Status=2\n");
            // Deleting the folder unplugs the phone: the watcher reports it disconnected and drops
            // its handle.
            Directory.Delete(Path.Combine(TestPhones.Root, "list-1"), true);
            AwaitList("list-1", d => d == null);
            Assert.Null(ConnectedDeviceList.GetInstance().Query("list-recovery"));
        }

        [Fact]
        public void SystemVersionsCompareAsVersions()
        {
            // Compared as text, "9.3" would sort after "10.3", so these asserts pass only if the
            // major numbers compare as numbers, 9 < 10.
            ConnectedDeviceInfo older = Connect("version-1", "ProductVersion=9.3\n");
            ConnectedDeviceInfo newer = Connect("version-2", "ProductVersion=10.3\n");
            Assert.True(older.SystemVersion.CompareTo(newer.SystemVersion) < 0);
            Assert.True(newer.SystemVersion.CompareTo(older.SystemVersion) > 0);
        }

        [Fact]
        public void TreeIsSizedFromThePhoneAndAllSelected()
        {
            // The expected sizes assume each file holds its own relative path as text, so
            // "MUSIC/s.mp3" weighs 11 bytes. No RINGTONE folder is written, so ringtones stay at
            // 0.
            ConnectedDeviceInfo device = Connect("tree-1", "", "CONTACTS/a.vcf", "MESSAGES/m.txt", "MESSAGE_ATTACHMENTS/x.jpg",
                "CAMERA_ROLL/p.jpg", "APP_PHOTOS/q.png", "MUSIC/s.mp3", "MUSIC/t.mp3", "BOOK/b.epub", "APP_DOCUMENT/d.doc");
            device.initDeviceDataTree();
            DeviceDataTree tree = device.DeviceDataTree;
            tree.UpdataTree();

            Assert.Equal("CONTACTS/a.vcf".Length, tree.FindChildByName("datatree_communicationdata_contacts").DataSize);
            // Messages and photos each sum two folders: MESSAGES with MESSAGE_ATTACHMENTS, and
            // CAMERA_ROLL with APP_PHOTOS.
            Assert.Equal("MESSAGES/m.txt".Length + "MESSAGE_ATTACHMENTS/x.jpg".Length, tree.FindChildByName("datatree_communicationdata_messages").DataSize);
            Assert.Equal("CAMERA_ROLL/p.jpg".Length + "APP_PHOTOS/q.png".Length, tree.FindChildByName("datatree_mediadata_photos").DataSize);
            Assert.Equal("MUSIC/s.mp3".Length * 2, tree.FindChildByName("datatree_mediadata_musics").DataSize);
            Assert.Equal("BOOK/b.epub".Length, tree.FindChildByName("datatree_mediadata_ibooks").DataSize);
            Assert.Equal(0, tree.FindChildByName("datatree_mediadata_ringtones").DataSize);
            Assert.Equal("APP_DOCUMENT/d.doc".Length, tree.FindChildByName("datatree_appdata").DataSize);
            // A parent's size is the sum of its children's sizes, checked here on the media
            // branch.
            Assert.Equal(tree.FindChildByName("datatree_mediadata").Children.Sum(c => c.DataSize), tree.FindChildByName("datatree_mediadata").DataSize);

            Assert.Equal(new[] { "datatree_communicationdata", "datatree_personaldata", "datatree_mediadata", "datatree_appdata" }, tree.Root.Children.Select(c => c.Name));
            Assert.True(tree.Root.IsSelected);
            // A new tree starts wholly selected, so its selected size equals the phone's total for
            // BACKUP_SELECT_ALL, which sums every data folder.
            Assert.Equal(device.Manager.GetDataSize(BackupOptions.BACKUP_SELECT_ALL), tree.Root.SelectedDataSize);
        }

        [Fact]
        public void SelectionRulesOfTheTree()
        {
            ConnectedDeviceInfo device = Connect("select-1", "", "CONTACTS/a.vcf", "NOTES/n.txt", "MUSIC/s.mp3");
            device.initDeviceDataTree();
            DeviceDataTree tree = device.DeviceDataTree;
            tree.UpdataTree();
            List<string> raised = new List<string>();
            tree.Root.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // Clearing one leaf unselects its parent and the root, since a parent counts as
            // selected only when all its children are. It also takes the leaf's 14 bytes off,
            // leaving 11 + 11.
            tree.FindChildByName("datatree_communicationdata_contacts").IsSelected = false;
            Assert.Contains("SelectedDataSizeStr", raised);
            Assert.False(tree.FindChildByName("datatree_communicationdata").IsSelected);
            Assert.False(tree.Root.IsSelected);
            Assert.Equal("NOTES/n.txt".Length + "MUSIC/s.mp3".Length, tree.Root.SelectedDataSize);
            // The mask drops BACKUP_CONTACTS and holds no music, ringtone or book flag, even
            // though music is still selected.
            Assert.Equal(BackupOptions.BACKUP_NOTES | BackupOptions.BACKUP_CALENDAR_REMINDER | BackupOptions.BACKUP_VOICEMEMOS
                | BackupOptions.BACKUP_SAFARI_BOOKMARK | BackupOptions.BACKUP_CAMERA_ROLL | BackupOptions.BACKUP_APP_PHOTOS | BackupOptions.BACKUP_APP_VIDEOS
                | BackupOptions.BACKUP_APP_DOCUMENT | BackupOptions.BACKUP_MESSAGES | BackupOptions.BACKUP_MESSAGE_ATTACHMENTS | BackupOptions.BACKUP_CALLHISTORY,
                tree.GetSelectedOptions());

            // Reselecting the only cleared leaf makes the root count as selected again.
            tree.FindChildByName("datatree_communicationdata_contacts").IsSelected = true;
            Assert.True(tree.Root.IsSelected);

            // Unselecting the root clears every node below it, and selecting a branch then selects
            // each of its children.
            tree.Root.IsSelected = false;
            Assert.True(tree.HasNoChildSelected);
            Assert.Equal(0, tree.Root.SelectedDataSize);
            tree.FindChildByName("datatree_mediadata").IsSelected = true;
            Assert.All(tree.FindChildByName("datatree_mediadata").Children, c => Assert.True(c.IsSelected));
            Assert.False(tree.HasNoChildSelected);
            // With only the media branch selected, the mask may hold only the photo and video
            // flags.
            Assert.Equal(0u, tree.GetSelectedOptions() & ~(BackupOptions.BACKUP_CAMERA_ROLL | BackupOptions.BACKUP_APP_PHOTOS | BackupOptions.BACKUP_APP_VIDEOS));
            // An unknown name yields null rather than throwing.
            Assert.Null(tree.FindChildByName("datatree_nosuchnode"));
        }
    }
}
