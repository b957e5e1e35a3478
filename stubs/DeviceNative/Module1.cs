// Stand-in for the native iOS device library's functions that DeviceService calls. Every answer
// comes from the phone's folder (see Phones.cs): its device.ini and its data folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

public static unsafe class Module1
{
    /// <summary>
    /// Starts watching the phones; report gets each phone's handle and state, on the watcher's
    /// thread.
    /// </summary>
    public static IConnectListener* CreateConnectListener(Action<int, DeviceState> report)
    {
        Phones.Listen(report);
        return (IConnectListener*)Marshal.AllocHGlobal(sizeof(IConnectListener));
    }

    /// <summary>
    /// 1: unlocked and trusted; 2: waiting for trust; 0: locked; -1: no such phone.
    /// </summary>
    public static int WiredConnEx(int handle)
    {
        Dictionary<string, string> ini = Phones.Ini(handle);
        if (ini == null)
            return -1;
        if (ini.GetValueOrDefault("Trusted", "1") != "1")
            return 2;
        return ini.GetValueOrDefault("Unlocked", "1") == "1" ? 1 : 0;
    }

    /// <summary>
    /// 0: normal; anything else is a recovery mode; -1: no such phone.
    /// </summary>
    public static int WiredConnGetStatus(int handle)
    {
        return int.Parse(Phones.Value(handle, "Status", "-1"));
    }

    public static bool IsOpeniCloudEx(int handle)
    {
        return Phones.Value(handle, "FindMyiPhone", "0") == "1";
    }

    public static void Sleep(int milliseconds)
    {
        Thread.Sleep(milliseconds);
    }

    /// <summary>
    /// A new record, text and all in one block, that NativeMethods.delete frees; null when no
    /// phone has this handle.
    /// </summary>
    public static DeviceInfo* GetDeviceInfo(int handle)
    {
        Dictionary<string, string> ini = Phones.Ini(handle);
        if (ini == null)
            return null;
        FieldInfo[] fields = typeof(DeviceInfo).GetFields();
        int textSize = fields.Sum(f => (ini.GetValueOrDefault(f.Name, "").Length + 1) * sizeof(char));
        byte* block = (byte*)Marshal.AllocHGlobal(sizeof(DeviceInfo) + textSize);
        char* text = (char*)(block + sizeof(DeviceInfo));
        foreach (FieldInfo field in fields)
        {
            string value = ini.GetValueOrDefault(field.Name, "");
            byte* at = block + (int)Marshal.OffsetOf<DeviceInfo>(field.Name);
            if (field.FieldType == typeof(char*))
            {
                *(char**)at = text;
                foreach (char c in value)
                    *text++ = c;
                *text++ = '\0';
            }
            else if (field.FieldType == typeof(long))
                *(long*)at = value == "" ? 0 : long.Parse(value);
            else
                *(int*)at = value == "" ? 0 : int.Parse(value);
        }
        return (DeviceInfo*)block;
    }

    public static string GetDeviceName(int handle)
    {
        return Phones.Value(handle, "DeviceName", "");
    }

    /// <summary>
    /// Whether the cloud sync of this table (an ICloudOpenType name) is on.
    /// </summary>
    public static bool IsiCloudSyncOpen(int handle, string table)
    {
        return Phones.Value(handle, "iCloud", "").Split(',').Any(t => t.Trim() == table);
    }

    public static bool HasBackupPassword(int handle)
    {
        return Phones.Value(handle, "BackupPassword", "") != "";
    }

    /// <summary>
    /// 0 when the helper app that photos need is installed and ready on the phone.
    /// </summary>
    public static int CheckHelperApp(int handle)
    {
        return Phones.Value(handle, "HelperApp", "0") == "1" ? 0 : 1;
    }

    /// <summary>
    /// Bytes of the files in the data folders of these categories, all of them for null.
    /// </summary>
    public static long GetDataSize(int handle, string[] categories)
    {
        return Phones.DataFolders(handle, categories).Sum(d => new DirectoryInfo(d).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length));
    }

    /// <summary>
    /// One record a file of the phone's MUSIC, RINGTONE and BOOK folders, in a block that the
    /// library keeps.
    /// </summary>
    public static tractInfo* GetAllMedias(int handle, out int count)
    {
        List<tractInfo> medias = new List<tractInfo>();
        foreach (MediaKind kind in Enum.GetValues<MediaKind>())
        {
            foreach (string dir in Phones.DataFolders(handle, new[] { kind.ToString() }))
            {
                foreach (FileInfo file in new DirectoryInfo(dir).GetFiles())
                    medias.Add(new tractInfo { type = (int)kind, size = file.Length, pid = medias.Count + 1 });
            }
        }
        count = medias.Count;
        tractInfo* records = (tractInfo*)Marshal.AllocHGlobal(Math.Max(1, count) * sizeof(tractInfo));
        for (int i = 0; i < count; i++)
            records[i] = medias[i];
        return records;
    }

    /// <summary>
    /// Copies the files of the source phone's folder of this media kind into the destination
    /// phone's folder of the same name, beside what is there; false when either phone is missing.
    /// </summary>
    public static bool CopyMedias(int sourceHandle, int handle, MediaKind kind)
    {
        string folder = Phones.Folder(handle);
        if (Phones.Folder(sourceHandle) == null || folder == null)
            return false;
        foreach (string dir in Phones.DataFolders(sourceHandle, new[] { kind.ToString() }))
            Phones.Copy(dir, Path.Combine(folder, kind.ToString()));
        return true;
    }

    /// <summary>
    /// Copies the phone's data folders of these categories (all for null) into a new backup at
    /// backupPath, with a Manifest.ini that keeps the phone's backup password.
    /// </summary>
    public static bool Backup(int handle, string backupPath, string[] categories)
    {
        if (Phones.Folder(handle) == null)
            return false;
        if (Directory.Exists(backupPath))
            Directory.Delete(backupPath, true);
        foreach (string dir in Phones.DataFolders(handle, categories))
            Phones.Copy(dir, Path.Combine(backupPath, Path.GetFileName(dir)));
        Directory.CreateDirectory(backupPath);
        File.WriteAllText(Path.Combine(backupPath, "Manifest.ini"), "BackupPassword=" + Phones.Value(handle, "BackupPassword", "") + "\n");
        return true;
    }

    /// <summary>
    /// Replaces each of the phone's data folders that the backup holds with the backup's; a
    /// protected backup needs its password, and nothing changes without it.
    /// </summary>
    public static bool Restore(int handle, string backupPath, string password)
    {
        string manifest = Path.Combine(backupPath, "Manifest.ini");
        string folder = Phones.Folder(handle);
        if (folder == null || !File.Exists(manifest))
            return false;
        string backupPassword = Phones.Parse(File.ReadAllText(manifest)).GetValueOrDefault("BackupPassword", "");
        if (backupPassword != "" && backupPassword != password)
            return false;
        foreach (string dir in Directory.GetDirectories(backupPath))
        {
            string target = Path.Combine(folder, Path.GetFileName(dir));
            if (Directory.Exists(target))
                Directory.Delete(target, true);
            Phones.Copy(dir, target);
        }
        return true;
    }
}
