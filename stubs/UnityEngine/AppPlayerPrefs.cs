// Stand-in for UnityEngine (Unity): PlayerPrefs kept in PlayerPrefs.json under Application.persistentDataPath.
// Not Unity's code; written for this project's callers.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;

        /// <summary>
        /// Unity keeps PlayerPrefs in the registry on Windows and in platform preference files
        /// elsewhere. This stub uses this one JSON file on every platform.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var e in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
                        prefs[e.Key] = e.Value.ValueKind == JsonValueKind.Number ? e.Value.GetInt32() : e.Value.GetString();
                return prefs;
            }
        }

        internal static void Forget() { prefs = null; }

        public static int GetInt(string key, int defaultValue = 0) { return Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { Prefs[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { Prefs[key] = value; }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Prefs.Remove(key); }

        public static void Save()
        {
            if (prefs != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }
    }
}
