// Stand-in for Unity's engine (UnityEngine): Application (level loading through the host's scene
// table, persistentDataPath, OpenURL, Quit), Screen and PlayerPrefs (a file in persistentDataPath),
// as on an Android device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{

    public static class Application
    {
        internal static string s_LevelName = "";
        public static string loadedLevelName { get { return s_LevelName; } }
        public static void LoadLevel(string name) { Core.LoadLevel(name, false); }
        public static AsyncOperation LoadLevelAsync(string name) { return Queue(name, false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Queue(name, true); }
        static AsyncOperation Queue(string name, bool additive)
        {
            AsyncOperation op = new AsyncOperation { m_Level = name, m_Additive = additive, m_Frame = Time.frameCount };
            Core.s_PendingLoads.Add(op);
            return op;
        }
        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity, which gives the app's own data folder, the path here comes from
                // PERSISTENT_DATA_PATH or a folder in the user's home, and the folder is created
                // on each read.
                string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".blackjack");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Only logs the URL, where Unity opens it in the device's browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        public static void Quit() { Debug.Log("Application.Quit"); EngineHost.QuitRequested = true; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed size and dpi, where Unity reports the device's screen.
        /// </summary>
        static int s_Width = 1024, s_Height = 768;
        internal static void Reset() { s_Width = 1024; s_Height = 768; }
        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static float dpi { get { return 160f; } }
    }

    // Kept in persistentDataPath/playerprefs.txt, written on every change.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static bool s_Loaded;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }
        static string Esc(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unesc(string s)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { b.Append(s[i]); continue; }
                char c = s[++i]; b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }
        internal static void Load()
        {
            s_Values.Clear(); s_Loaded = true;
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                string k = Unesc(p[1]), v = Unesc(p[2]);
                if (p[0] == "i") s_Values[k] = int.Parse(v); else if (p[0] == "f") s_Values[k] = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); else s_Values[k] = v;
            }
        }
        static Dictionary<string, object> Values { get { if (!s_Loaded) Load(); return s_Values; } }
        static void Set(string key, object value) { Values[key] = value; Save(); }
        static T Get<T>(string key, T def) { object v; return Values.TryGetValue(key, out v) && v is T t ? t : def; }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static void Save()
        {
            StringBuilder b = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in Values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString();
                b.Append(type).Append('\t').Append(Esc(kv.Key)).Append('\t').Append(Esc(v)).Append('\n');
            }
            File.WriteAllText(FilePath, b.ToString());
        }
    }
}
