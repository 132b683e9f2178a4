// Stand-in for Unity's UnityEngine.Application and PlayerPrefs, plus StandIn (the stand-in's settings:
// PROGRAM_DATA_DIR, PROGRAM_ASSETS_DIR, PROGRAM_HOSTS). PlayerPrefs are kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class StandIn
    {
        static string _assets, _data;
        static Dictionary<string, string> _hosts;

        public static string DataDir
        {
            get
            {
                if (_data != null) return _data;
                var d = Environment.GetEnvironmentVariable("PROGRAM_DATA_DIR");
                return _data = Path.GetFullPath(string.IsNullOrEmpty(d) ? Path.Combine(Directory.GetCurrentDirectory(), ".data") : d);
            }
            set => _data = value;
        }

        public static string AssetsDir
        {
            get
            {
                if (_assets != null) return _assets;
                var d = Environment.GetEnvironmentVariable("PROGRAM_ASSETS_DIR");
                if (!string.IsNullOrEmpty(d)) return _assets = Path.GetFullPath(d);
                return _assets = FindAssets(Directory.GetCurrentDirectory()) ?? FindAssets(AppContext.BaseDirectory)
                    ?? Path.Combine(Directory.GetCurrentDirectory(), "Assets");
            }
            set => _assets = value;
        }

        static string FindAssets(string from)
        {
            for (var d = new DirectoryInfo(from); d != null; d = d.Parent)
            {
                var a = Path.Combine(d.FullName, "Assets");
                if (Directory.Exists(a)) return a;
            }
            return null;
        }

        // Rewrites the host of an URL through PROGRAM_HOSTS ("host=127.0.0.1:5080;other=..."), https becoming http.
        public static string MapUrl(string url)
        {
            if (_hosts == null)
            {
                var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var pair in (Environment.GetEnvironmentVariable("PROGRAM_HOSTS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    int i = pair.IndexOf('=');
                    if (i > 0) h[pair.Substring(0, i).Trim()] = pair.Substring(i + 1).Trim();
                }
                _hosts = h;
            }
            if (!Uri.TryCreate(url, UriKind.Absolute, out var u) || !_hosts.TryGetValue(u.Host, out var target)) return url;
            return "http://" + target + u.PathAndQuery + u.Fragment;
        }

        internal static void ResetSettings() { _assets = null; _data = null; _hosts = null; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
    public enum SystemLanguage { English = 10, Unknown = 43 }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                var p = Path.Combine(StandIn.DataDir, "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath => StandIn.AssetsDir;
        public static string streamingAssetsPath => Path.Combine(StandIn.AssetsDir, "StreamingAssets");
        public static string temporaryCachePath
        {
            get
            {
                var p = Path.Combine(StandIn.DataDir, "cache");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Program";
        public static string companyName { get; set; } = "Company";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void Quit() => UnityPlayer.Quit();
        public static void Quit(int exitCode) => UnityPlayer.Quit();

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;
        static readonly object _lock = new object();

        static string FilePath => Path.Combine(StandIn.DataDir, "playerprefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    var raw = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
                    if (raw != null)
                        foreach (var kv in raw)
                            _values[kv.Key] = kv.Value is long l ? (int)l : kv.Value is double d ? (float)d : kv.Value?.ToString();
                }
                return _values;
            }
        }

        internal static void Unload() { lock (_lock) _values = null; }

        static void Set(string key, object value)
        {
            lock (_lock)
            {
                Values[key] = value;
                Save();
            }
        }

        static T Get<T>(string key, T def)
        {
            lock (_lock) return Values.TryGetValue(key, out var v) && v is T t ? t : def;
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (_lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (_lock) { if (Values.Remove(key)) Save(); } }
        public static void DeleteAll() { lock (_lock) { Values.Clear(); Save(); } }

        public static void Save()
        {
            lock (_lock)
            {
                if (_values == null) return;
                Directory.CreateDirectory(StandIn.DataDir);
                var tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(_values, Formatting.Indented));
                File.Move(tmp, FilePath, true);
            }
        }
    }
}
