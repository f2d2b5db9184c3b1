// Stand-in for Unity's engine (UnityEngine): assets (Texture, Texture2D, RenderTexture, Material,
// Shader, Mesh, Font, TextAsset), Resources.Load (text files under Resources/, the host's prefabs, blank
// placeholders for missing art), and WWW/AssetBundle/Caching over local files (no network).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = width; m_Height = height; this.format = format; m_Pixels = new Color[Math.Max(0, width * height)]; }
        Color[] Px { get { if (m_Pixels.Length != m_Width * m_Height) Array.Resize(ref m_Pixels, m_Width * m_Height); return m_Pixels; } }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int w, int h) { m_Width = w; m_Height = h; m_Pixels = new Color[w * h]; return true; }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        // Reads the size from a PNG header; the picture itself stays blank.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
            return true;
        }
        public byte[] EncodeToPNG()
        {
            byte[] b = new byte[24];
            new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }.CopyTo(b, 0);
            for (int i = 0; i < 4; i++) { b[16 + i] = (byte)(m_Width >> (24 - 8 * i)); b[20 + i] = (byte)(m_Height >> (24 - 8 * i)); }
            return b;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; shader = source.shader; renderQueue = source.renderQueue; foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value; }
        public Material(string contents) { }
        internal override Object CloneAsset() { return new Material(this); }
        T Get<T>(string p, T def) { object v; return m_Props.TryGetValue(p, out v) && v is T t ? t : def; }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture GetTexture(string p) { return Get<Texture>(p, null); }
        public void SetTexture(string p, Texture t) { m_Props[p] = t; }
        public Color GetColor(string p) { return Get(p, Color.white); }
        public void SetColor(string p, Color c) { m_Props[p] = c; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0], uv2 = new Vector2[0];
        public Color[] colors = new Color[0];
        public Vector4[] tangents = new Vector4[0];
        public int[] triangles = new int[0];
        public Bounds bounds;
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals() { normals = new Vector3[m_Vertices.Length]; for (int i = 0; i < normals.Length; i++) normals[i] = Vector3.back; }
        public void Clear() { m_Vertices = new Vector3[0]; normals = new Vector3[0]; uv = uv2 = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; bounds = new Bounds(); }
        internal override Object CloneAsset()
        {
            Mesh m = new Mesh { name = name, normals = (Vector3[])normals.Clone(), uv = (Vector2[])uv.Clone(), uv2 = (Vector2[])uv2.Clone(), colors = (Color[])colors.Clone(), triangles = (int[])triangles.Clone(), tangents = (Vector4[])tangents.Clone() };
            m.vertices = m_Vertices; return m;
        }
    }

    public sealed class Font : Object
    {
        public Material material { get; set; }
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class TextAsset : Object
    {
        internal string m_Text = ""; internal byte[] m_Bytes;
        public string text { get { return m_Text; } }
        public byte[] bytes { get { return m_Bytes ?? Encoding.UTF8.GetBytes(m_Text); } }
        public override string ToString() { return m_Text; }
        internal static TextAsset FromFile(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            return new TextAsset { name = Path.GetFileNameWithoutExtension(file), m_Bytes = b, m_Text = new StreamReader(new MemoryStream(b), Encoding.UTF8, true).ReadToEnd() };
        }
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor anchor;
        public Color color = Color.white;
        public bool richText = true;
    }

    public class ResourceRequest : AsyncOperation { internal Object m_Asset; public Object asset { get { return m_Asset; } } }

    public static class Resources
    {
        static readonly string[] s_TextExts = { ".xml", ".txt", ".bytes", ".json", ".csv" };
        // Text file under a folder: path + .xml/.txt/... (or the path itself if it has its own extension).
        internal static TextAsset FindText(string root, string path)
        {
            if (root == null || path == null) return null;
            foreach (string ext in s_TextExts) { string f = Path.Combine(root, path + ext); if (File.Exists(f)) return TextAsset.FromFile(f); }
            return null;
        }
        internal static Object Placeholder(string path, Type type)
        {
            if (type == null || type == typeof(Object)) type = path.StartsWith("Sounds/") ? typeof(AudioClip) : path.StartsWith("Fonts/") ? typeof(Font) : typeof(Texture2D);
            if (type == typeof(Texture) || type.IsAbstract) type = typeof(Texture2D);
            string key = type.FullName + ":" + path;
            Object o;
            if (Core.s_Placeholders.TryGetValue(key, out o)) return o;
            if (type == typeof(Texture2D)) o = new Texture2D(2, 2);
            else if (type == typeof(Material)) o = new Material((Shader)null);
            else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(TextAsset)) return null;
            else { try { o = (Object)Activator.CreateInstance(type, true); } catch (MissingMethodException) { return null; } }
            o.name = Path.GetFileName(path);
            return Core.s_Placeholders[key] = o;
        }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Type t = systemTypeInstance ?? typeof(Object);
            if (t == typeof(Object) || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                Object p = Core.LoadPrefab(path);
                if (p != null) return typeof(Component).IsAssignableFrom(t) && p is GameObject g ? g.GetComponent(t) : p;
            }
            if (t == typeof(Object) || t == typeof(TextAsset))
            {
                TextAsset ta = FindText(EngineHost.ResourcesRoot, path);
                if (ta != null) return ta;
            }
            return Placeholder(path, t);
        }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { m_Asset = Load(path, type), m_Done = true }; }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true }; }
    }

    public class AssetBundleRequest : AsyncOperation { internal Object m_Asset; public Object asset { get { return m_Asset; } } }

    // A bundle is a local UTF-8 text file, one asset a line: <assetName>=<path> ('#' comments). The entry
    // "main" (else the first) is mainAsset. A path names a text file beside the bundle (as given, or with
    // .xml/.txt), giving a TextAsset, or else a Resources path loaded as Resources.Load does.
    public sealed class AssetBundle : Object
    {
        readonly string m_Folder;
        readonly List<KeyValuePair<string, string>> m_Entries = new List<KeyValuePair<string, string>>();
        bool m_Unloaded;
        internal AssetBundle(string file)
        {
            name = Path.GetFileNameWithoutExtension(file); m_Folder = Path.GetDirectoryName(file) ?? "";
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim(); int eq = line.IndexOf('=');
                if (line.Length == 0 || line.StartsWith("#") || eq < 0) continue;
                m_Entries.Add(new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
            }
        }
        Object Resolve(string path, Type type)
        {
            string f = Path.Combine(m_Folder, path);
            if (File.Exists(f)) return TextAsset.FromFile(f);
            TextAsset t = Resources.FindText(m_Folder, path);
            return t ?? Resources.Load(path, type);
        }
        public Object mainAsset
        {
            get
            {
                if (m_Unloaded || m_Entries.Count == 0) return null;
                int i = m_Entries.FindIndex(e => e.Key == "main");
                return Resolve(m_Entries[i < 0 ? 0 : i].Value, typeof(Object));
            }
        }
        public bool Contains(string n) { return m_Entries.Exists(e => e.Key == n); }
        public Object Load(string n) { return Load(n, typeof(Object)); }
        public Object Load(string n, Type type)
        {
            if (m_Unloaded) return null;
            int i = m_Entries.FindIndex(e => e.Key == n);
            return i < 0 ? null : Resolve(m_Entries[i].Value, type);
        }
        public AssetBundleRequest LoadAsync(string n, Type type) { return new AssetBundleRequest { m_Asset = Load(n, type), m_Done = true }; }
        public void Unload(bool unloadAllLoadedObjects) { m_Unloaded = true; }
    }

    public static class Caching
    {
        internal static readonly HashSet<string> s_Cached = new HashSet<string>();
        public static bool ready { get { return true; } }
        public static bool enabled { get { return true; } set { } }
        public static bool IsVersionCached(string url, int version) { return s_Cached.Contains(url + "#" + version); }
    }

    // Reads file:// URLs on this machine, finishing on the next frame; any other scheme fails with an
    // error (no network here).
    public sealed class WWW : IDisposable
    {
        readonly int m_Frame = Time.frameCount;
        readonly string m_File, m_Error;
        byte[] m_Bytes;
        AssetBundle m_Bundle;
        public string url { get; private set; }
        public WWW(string url) : this(url, (byte[])null) { }
        public WWW(string url, byte[] postData)
        {
            this.url = url;
            string path = url.StartsWith("file://") ? Uri.UnescapeDataString(url.Substring(7)) : url.Contains("://") ? null : url;
            if (path == null) m_Error = "network access disabled";
            else if (!File.Exists(path)) m_Error = "404 Not Found: " + url;
            else m_File = path;
        }
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            WWW w = new WWW(url);
            if (w.m_Error == null) Caching.s_Cached.Add(url + "#" + version);
            return w;
        }
        public bool isDone { get { return Time.frameCount > m_Frame; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? m_Error : null; } }
        public byte[] bytes { get { return m_File == null || !File.Exists(m_File) ? new byte[0] : m_Bytes ?? (m_Bytes = File.ReadAllBytes(m_File)); } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public AssetBundle assetBundle { get { return m_File == null ? null : m_Bundle ?? (m_Bundle = new AssetBundle(m_File)); } }
        public void Dispose() { }
    }
}
