using System;
using System.IO;

namespace DeviceDataTransfer.Tests
{
    /// <summary>
    /// The tests' phones: folders under a PHONES_DIR of this run, as the device stand-in reads them.
    /// </summary>
    internal static class TestPhones
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "phones-" + Guid.NewGuid().ToString("N"));

        static TestPhones()
        {
            Environment.SetEnvironmentVariable("PHONES_DIR", Root);
        }

        /// <summary>
        /// Writes the phone's data files, each holding its own path, then its device.ini.
        /// </summary>
        public static void Write(string uuid, string ini, params string[] files)
        {
            string folder = Path.Combine(Root, uuid);
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
                File.WriteAllText(Path.Combine(folder, file), file);
            }
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "device.ini"), "UniqueDeviceID=" + uuid + "\n" + ini);
        }
    }
}
