// Stand-in for the phones on the cable: each subfolder of PHONES_DIR (unset: "phones" beside the
// running program) that holds a device.ini is one phone, and removing the folder unplugs it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

internal static class Phones
{
    private static readonly object sync = new object();
    private static readonly Dictionary<int, string> folders = new Dictionary<int, string>();
    private static readonly List<Action<int, DeviceState>> listeners = new List<Action<int, DeviceState>>();
    private static Thread watcher;

    private static string Root
    {
        get { return Environment.GetEnvironmentVariable("PHONES_DIR") ?? Path.Combine(AppContext.BaseDirectory, "phones"); }
    }

    public static void Listen(Action<int, DeviceState> report)
    {
        lock (sync)
        {
            listeners.Add(report);
            if (watcher == null)
            {
                watcher = new Thread(Watch) { IsBackground = true };
                watcher.Start();
            }
        }
    }

    /// <summary>
    /// Polls the folder: a new phone gets the next handle, kept while the folder stays, and its
    /// state is reported again whenever its device.ini changes.
    /// </summary>
    private static void Watch()
    {
        Dictionary<string, KeyValuePair<int, string>> known = new Dictionary<string, KeyValuePair<int, string>>();
        int lastHandle = 0;
        while (true)
        {
            Dictionary<string, string> now = new Dictionary<string, string>();
            foreach (string dir in Directory.Exists(Root) ? Directory.GetDirectories(Root) : new string[0])
            {
                string ini = Read(Path.Combine(dir, "device.ini"));
                if (ini != null)
                    now[dir] = ini;
            }
            foreach (string gone in known.Keys.Except(now.Keys).ToList())
            {
                Report(known[gone].Key, DeviceState.ENUM_DEVICE_STATE_DISCONNECTED);
                lock (sync)
                    folders.Remove(known[gone].Key);
                known.Remove(gone);
            }
            foreach (KeyValuePair<string, string> phone in now)
            {
                KeyValuePair<int, string> old;
                if (known.TryGetValue(phone.Key, out old) && old.Value == phone.Value)
                    continue;
                int handle = old.Key != 0 ? old.Key : ++lastHandle;
                known[phone.Key] = new KeyValuePair<int, string>(handle, phone.Value);
                lock (sync)
                    folders[handle] = phone.Key;
                Dictionary<string, string> ini = Parse(phone.Value);
                if (ini.GetValueOrDefault("Status", "0") != "0")
                    Report(handle, DeviceState.ENUM_DEVICE_STATE_RECOVERY);
                else
                    Report(handle, ini.GetValueOrDefault("Trusted", "1") == "1" ? DeviceState.ENUM_DEVICE_STATE_CONNECTED : DeviceState.ENUM_DEVICE_STATE_WAIT_TRUST);
            }
            Thread.Sleep(250);
        }
    }

    private static void Report(int handle, DeviceState state)
    {
        Action<int, DeviceState>[] targets;
        lock (sync)
            targets = listeners.ToArray();
        foreach (Action<int, DeviceState> report in targets)
            report(handle, state);
    }

    private static string Read(string file)
    {
        try
        {
            return File.ReadAllText(file);
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// The phone's folder, or null when no phone has this handle.
    /// </summary>
    public static string Folder(int handle)
    {
        string folder;
        lock (sync)
            return folders.TryGetValue(handle, out folder) ? folder : null;
    }

    /// <summary>
    /// The phone's device.ini as keys and values, or null when no phone has this handle.
    /// </summary>
    public static Dictionary<string, string> Ini(int handle)
    {
        string folder = Folder(handle);
        string text = folder == null ? null : Read(Path.Combine(folder, "device.ini"));
        return text == null ? null : Parse(text);
    }

    /// <summary>
    /// Key=Value lines as keys and values.
    /// </summary>
    public static Dictionary<string, string> Parse(string text)
    {
        Dictionary<string, string> ini = new Dictionary<string, string>();
        foreach (string line in text.Split('\n'))
        {
            string[] pair = line.Split('=', 2);
            if (pair.Length == 2)
                ini[pair[0].Trim()] = pair[1].Trim();
        }
        return ini;
    }

    public static string Value(int handle, string key, string fallback)
    {
        Dictionary<string, string> ini = Ini(handle);
        string value;
        return ini != null && ini.TryGetValue(key, out value) ? value : fallback;
    }

    /// <summary>
    /// The phone's data folders that these categories name, all of them for null.
    /// </summary>
    public static IEnumerable<string> DataFolders(int handle, string[] categories)
    {
        string folder = Folder(handle);
        if (folder == null)
            return new string[0];
        return Directory.GetDirectories(folder).Where(d => categories == null || categories.Contains(Path.GetFileName(d)));
    }

    public static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
        foreach (string dir in Directory.GetDirectories(from))
            Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
    }
}
