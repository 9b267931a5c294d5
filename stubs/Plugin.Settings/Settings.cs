// Stand-in for the Xam.Plugins.Settings package (assembly Plugin.Settings), which no registry here serves: only the members TALVITIA calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// String settings kept on the device. fileName picks a separate store; null is the app's
    /// default store.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);

        void Remove(string key, string fileName = null);

        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly ISettings current = new JsonFileSettings();

        public static ISettings Current
        {
            get { return current; }
        }
    }

    /// <summary>
    /// Keeps the settings in one JSON file, so they survive a restart:
    /// { "store": { "key": "value", ... }, ... } with "" naming the default store. The file is
    /// TALVITIA_SETTINGS_FILE if that environment variable is set, else
    /// (LocalApplicationData)/TALVITIA/settings.json. The variable is read on every call, so a
    /// test can point each run at a file of its own.
    /// </summary>
    class JsonFileSettings : ISettings
    {
        readonly object gate = new object();
        string loadedPath;
        Dictionary<string, Dictionary<string, string>> stores;

        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("TALVITIA_SETTINGS_FILE");
                if (!string.IsNullOrEmpty(path))
                {
                    return Path.GetFullPath(path);
                }
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(folder, "TALVITIA", "settings.json");
            }
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            CheckKey(key);
            lock (gate)
            {
                Dictionary<string, string> store;
                string value;
                if (Load().TryGetValue(fileName ?? "", out store) && store.TryGetValue(key, out value))
                {
                    return value;
                }
                return defaultValue;
            }
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            CheckKey(key);
            lock (gate)
            {
                var all = Load();
                Dictionary<string, string> store;
                if (!all.TryGetValue(fileName ?? "", out store))
                {
                    store = new Dictionary<string, string>();
                    all[fileName ?? ""] = store;
                }
                string old;
                if (store.TryGetValue(key, out old) && old == value)
                {
                    return false;
                }
                store[key] = value;
                Save();
                return true;
            }
        }

        public void Remove(string key, string fileName = null)
        {
            CheckKey(key);
            lock (gate)
            {
                Dictionary<string, string> store;
                if (Load().TryGetValue(fileName ?? "", out store) && store.Remove(key))
                {
                    Save();
                }
            }
        }

        public bool Contains(string key, string fileName = null)
        {
            CheckKey(key);
            lock (gate)
            {
                Dictionary<string, string> store;
                return Load().TryGetValue(fileName ?? "", out store) && store.ContainsKey(key);
            }
        }

        static void CheckKey(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
        }

        Dictionary<string, Dictionary<string, string>> Load()
        {
            string path = FilePath;
            if (stores != null && path == loadedPath)
            {
                return stores;
            }
            loadedPath = path;
            stores = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                : null;
            if (stores == null)
            {
                stores = new Dictionary<string, Dictionary<string, string>>();
            }
            return stores;
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
            // Written beside the file and then moved over it, so a crash never leaves half a file.
            string temp = loadedPath + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(stores, new JsonSerializerOptions { WriteIndented = true }));
            if (File.Exists(loadedPath))
            {
                File.Replace(temp, loadedPath, null);
            }
            else
            {
                File.Move(temp, loadedPath);
            }
        }
    }
}
