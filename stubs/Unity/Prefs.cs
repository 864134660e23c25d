// Stand-in for Unity's PlayerPrefs (a JSON file under Application.persistentDataPath), SystemInfo
// (deviceUniqueIdentifier kept in a file there) and Application (data path from ELRODEX_DATA_DIR,
// reachability switched by the host, Quit).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>ELRODEX_DATA_DIR, else ~/.config/unity3d/ElroDex; read on every call, created when missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("ELRODEX_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "ElroDex");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static NetworkReachability internetReachability => EngineHost.Offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Ends the loop: at the end of this frame OnApplicationQuit runs and every object is destroyed.</summary>
        public static void Quit() { EngineHost.QuitRequested = true; }
    }

    public static class SystemInfo
    {
        /// <summary>A GUID made once per data folder (one per install) and kept in a file there.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device_id");
                lock (typeof(SystemInfo))
                {
                    if (File.Exists(file))
                    {
                        string id = File.ReadAllText(file).Trim();
                        if (id.Length > 0) return id;
                    }
                    string made = Guid.NewGuid().ToString("N");
                    File.WriteAllText(file, made);
                    return made;
                }
            }
        }
    }

    public static class PlayerPrefs
    {
        private static readonly object _lock = new object();
        private static string _loadedFrom;
        private static Dictionary<string, JToken> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        /// <summary>Loads lazily; a changed data folder setting is read again.</summary>
        private static Dictionary<string, JToken> Values()
        {
            string path = FilePath;
            if (_values != null && _loadedFrom == path) return _values;
            _values = new Dictionary<string, JToken>();
            _loadedFrom = path;
            if (File.Exists(path))
            {
                try
                {
                    foreach (var kv in JObject.Parse(File.ReadAllText(path))) _values[kv.Key] = kv.Value;
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
            }
            return _values;
        }

        private static void Write()
        {
            var o = new JObject();
            foreach (var kv in _values) o[kv.Key] = kv.Value;
            File.WriteAllText(_loadedFrom, o.ToString(Formatting.Indented));
        }

        private static void Set(string key, JToken value) { lock (_lock) { Values()[key] = value; Write(); } }
        private static JToken Get(string key) { lock (_lock) return Values().TryGetValue(key, out JToken v) ? v : null; }

        public static void SetInt(string key, int value) { Set(key, new JValue(value)); }
        public static void SetString(string key, string value) { Set(key, new JValue(value ?? "")); }
        public static int GetInt(string key, int defaultValue) { JToken v = Get(key); return v != null && v.Type == JTokenType.Integer ? v.Value<int>() : defaultValue; }
        public static string GetString(string key, string defaultValue) { JToken v = Get(key); return v != null && v.Type == JTokenType.String ? v.Value<string>() : defaultValue; }
        public static bool HasKey(string key) { return Get(key) != null; }
        public static void DeleteKey(string key) { lock (_lock) { if (Values().Remove(key)) Write(); } }
        /// <summary>Every change is written at once; Save is kept for the callers.</summary>
        public static void Save() { lock (_lock) { Values(); Write(); } }

        internal static void ForgetCache() { lock (_lock) { _values = null; _loadedFrom = null; } }
    }
}
