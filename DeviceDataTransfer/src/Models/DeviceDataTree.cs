using System;
using System.Collections.Generic;
using System.Linq;
using DeviceDataTransfer.Helpers;
using DeviceService;

namespace DeviceDataTransfer.Models
{
    /// <summary>
    /// A phone's data as a tree: the communication, personal and media groups and the app data,
    /// every node selected at first. UpdataTree sizes each leaf from the phone.
    /// </summary>
    public class DeviceDataTree
    {
        private static readonly string[] Groups = { "datatree_communicationdata", "datatree_personaldata", "datatree_mediadata" };

        /// <summary>
        /// Each leaf with the BackupOptions flags that name its data, in the order shown; it serves
        /// both the sizes and the transfer. The media leaves name none: their data is the phone's
        /// medias of one kind (LeafMedias).
        /// </summary>
        public static readonly Dictionary<string, UInt32> LeafFlags = new Dictionary<string, UInt32>
        {
            { "datatree_communicationdata_contacts", BackupOptions.BACKUP_CONTACTS },
            { "datatree_communicationdata_messages", BackupOptions.BACKUP_MESSAGES | BackupOptions.BACKUP_MESSAGE_ATTACHMENTS },
            { "datatree_communicationdata_callinghistory", BackupOptions.BACKUP_CALLHISTORY },
            { "datatree_personaldata_notes", BackupOptions.BACKUP_NOTES },
            { "datatree_personaldata_schedules", BackupOptions.BACKUP_CALENDAR_REMINDER },
            { "datatree_personaldata_voicenotes", BackupOptions.BACKUP_VOICEMEMOS },
            { "datatree_personaldata_safariremarks", BackupOptions.BACKUP_SAFARI_BOOKMARK },
            { "datatree_mediadata_photos", BackupOptions.BACKUP_CAMERA_ROLL | BackupOptions.BACKUP_APP_PHOTOS },
            { "datatree_mediadata_videos", BackupOptions.BACKUP_APP_VIDEOS },
            { "datatree_mediadata_musics", 0 },
            { "datatree_mediadata_ringtones", 0 },
            { "datatree_mediadata_ibooks", 0 },
            { "datatree_appdata", BackupOptions.BACKUP_APP_DOCUMENT },
        };

        public static readonly Dictionary<string, MediaKind> LeafMedias = new Dictionary<string, MediaKind>
        {
            { "datatree_mediadata_musics", MediaKind.MUSIC },
            { "datatree_mediadata_ringtones", MediaKind.RINGTONE },
            { "datatree_mediadata_ibooks", MediaKind.BOOK },
        };

        private readonly DeviceManager manager;

        public DeviceDataTree(DeviceManager manager)
        {
            this.manager = manager;
            this.Root = NewNode("datatree_root");
            foreach (string leaf in LeafFlags.Keys)
            {
                string group = Groups.FirstOrDefault(g => leaf.StartsWith(g + "_"));
                DataTreeNode parent = group == null ? this.Root : this.FindChildByName(group);
                if (parent == null)
                {
                    parent = NewNode(group);
                    this.Root.AddChild(parent);
                }
                parent.AddChild(NewNode(leaf));
            }
            this.Root.IsSelected = true;
        }

        public DataTreeNode Root { get; private set; }

        private static DataTreeNode NewNode(string name)
        {
            return new DataTreeNode(name, LanguageHelper.GetInstance().GetString(name));
        }

        /// <summary>
        /// Reads every leaf's size from the phone again.
        /// </summary>
        public void UpdataTree()
        {
            List<MediaInfoWrapper> medias = this.manager.GetAllMedias();
            foreach (KeyValuePair<string, UInt32> leaf in LeafFlags)
            {
                MediaKind kind;
                this.FindChildByName(leaf.Key).DataSize = LeafMedias.TryGetValue(leaf.Key, out kind)
                    ? medias.Where(m => m.MediaType == (int)kind).Sum(m => m.Size)
                    : this.manager.GetDataSize(leaf.Value);
            }
        }

        private static IEnumerable<DataTreeNode> Nodes(DataTreeNode node)
        {
            yield return node;
            foreach (DataTreeNode child in node.Children)
            {
                foreach (DataTreeNode below in Nodes(child))
                {
                    yield return below;
                }
            }
        }

        /// <summary>
        /// The node of this name anywhere in the tree, or null.
        /// </summary>
        public DataTreeNode FindChildByName(string name)
        {
            return Nodes(this.Root).FirstOrDefault(n => n.Name == name);
        }

        public bool HasNoChildSelected
        {
            get { return !Nodes(this.Root).Any(n => n.IsSelected); }
        }

        /// <summary>
        /// The BackupOptions flags of the selected leaves; 0 when they name none.
        /// </summary>
        public UInt32 GetSelectedOptions()
        {
            return LeafFlags.Where(l => this.FindChildByName(l.Key).IsSelected).Aggregate(0u, (options, l) => options | l.Value);
        }
    }
}
