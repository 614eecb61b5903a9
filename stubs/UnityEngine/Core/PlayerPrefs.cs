// Stand-in for UnityEngine.PlayerPrefs (Unity engine): plain replacement, a dictionary of int, float and
// string values kept in memory and written by Save() to PlayerPrefs.json in Application.persistentDataPath
// (read on first use, and again when that folder changes).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        public const string FileName = "PlayerPrefs.json";

        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store s_Store;
        static string s_Folder;
        static readonly object s_Lock = new object();

        static Store Data
        {
            get
            {
                string folder = Application.persistentDataPath;
                if (s_Store == null || s_Folder != folder)
                {
                    s_Folder = folder;
                    s_Store = Load(Path.Combine(folder, FileName));
                }
                return s_Store;
            }
        }

        static Store Load(string file)
        {
            try
            {
                if (File.Exists(file))
                    return JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) ?? new Store();
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + file + ": " + e.Message);
            }
            return new Store();
        }

        // Drops the values held in memory (EngineLoop.Reset); they are read from the file again on next use.
        internal static void ResetCache()
        {
            lock (s_Lock)
            {
                s_Store = null;
                s_Folder = null;
            }
        }

        static void RemoveKey(Store d, string key)
        {
            d.ints.Remove(key);
            d.floats.Remove(key);
            d.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            lock (s_Lock)
            {
                var d = Data;
                RemoveKey(d, key);
                d.ints[key] = value;
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (s_Lock)
            {
                var d = Data;
                RemoveKey(d, key);
                d.floats[key] = value;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (s_Lock)
            {
                var d = Data;
                RemoveKey(d, key);
                d.strings[key] = value ?? string.Empty;
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock)
            {
                int v;
                return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
            }
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock)
            {
                float v;
                return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
            }
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock)
            {
                string v;
                return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                var d = Data;
                return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                RemoveKey(Data, key);
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                var d = Data;
                d.ints.Clear();
                d.floats.Clear();
                d.strings.Clear();
            }
        }

        /// <summary>
        /// This writes the file only when called. Unity also writes the values when the application
        /// quits.
        /// </summary>
        public static void Save()
        {
            lock (s_Lock)
            {
                var d = Data;
                string file = Path.Combine(s_Folder, FileName);
                try
                {
                    File.WriteAllText(file, JsonConvert.SerializeObject(d, Formatting.Indented));
                }
                catch (Exception e)
                {
                    Debug.LogError("PlayerPrefs: could not write " + file + ": " + e.Message);
                }
            }
        }
    }
}
