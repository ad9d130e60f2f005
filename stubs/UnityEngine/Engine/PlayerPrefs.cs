// Stand-in for UnityEngine.PlayerPrefs: key-value settings kept in a JSON file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Entry
        {
            public string type { get; set; }
            public string value { get; set; }
        }

        static Dictionary<string, Entry> entries;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        }

        static Dictionary<string, Entry> Entries
        {
            get
            {
                if (entries == null)
                {
                    entries = new Dictionary<string, Entry>();
                    string path = FilePath;
                    if (File.Exists(path))
                    {
                        try
                        {
                            entries = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(path)) ?? entries;
                        }
                        catch (JsonException e)
                        {
                            Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message);
                        }
                    }
                }
                return entries;
            }
        }

        static void Set(string key, string type, string value)
        {
            Entries[key] = new Entry { type = type, value = value };
            // Each Set call writes the whole file to disk at once, unlike Unity, which keeps
            // changes in memory and writes them to disk only on Save or when the application
            // quits.
            Save();
        }

        static Entry Get(string key, string type)
        {
            return Entries.TryGetValue(key, out Entry e) && e.type == type ? e : null;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            Entry e = Get(key, "int");
            return e == null ? defaultValue : int.Parse(e.value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, "float", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            Entry e = Get(key, "float");
            return e == null ? defaultValue : float.Parse(e.value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value ?? "");
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            Entry e = Get(key, "string");
            return e == null ? defaultValue : e.value;
        }


        public static void DeleteKey(string key)
        {
            if (Entries.Remove(key))
            {
                Save();
            }
        }


        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Entries));
        }

        // Forgets the cached values so they are read from the file again (EngineHost.Reset).
        internal static void ClearCache()
        {
            entries = null;
        }
    }
}
