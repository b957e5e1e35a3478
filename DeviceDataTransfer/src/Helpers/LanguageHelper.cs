using System;
using System.Collections;
using System.Collections.Generic;

namespace DeviceDataTransfer.Helpers
{
    /// <summary>
    /// The program's strings by key. The App loads them from its language resources; a key with no
    /// string is given back as it is.
    /// </summary>
    public class LanguageHelper
    {
        private static readonly LanguageHelper instance = new LanguageHelper();
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static LanguageHelper GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Takes every string of these resources under its key.
        /// </summary>
        public void Load(IDictionary resources)
        {
            foreach (DictionaryEntry entry in resources)
            {
                if (entry.Value is string)
                {
                    this.strings[entry.Key.ToString()] = (string)entry.Value;
                }
            }
        }

        public string GetString(string key)
        {
            string text;
            return this.strings.TryGetValue(key, out text) ? text : key;
        }
    }
}
