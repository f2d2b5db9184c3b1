// Stand-in for Unity's engine (UnityEngine): Camera (orthographic and perspective projection),
// renderers, mesh filter, colliders and Physics raycasts against box-shaped colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
        public bool orthographic;
        public int cullingMask = -1;
        public Rect rect = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture;
        float m_Aspect = -1;

        public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        public static Camera current { get { return main; } }
        public static Camera[] allCameras { get { return ((Camera[])FindObjectsOfType(typeof(Camera))).Where(c => c.enabled).ToArray(); } }
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height); } }
        public Rect pixelRect { get { return new Rect(targetTexture != null ? 0 : Screen.width * rect.x, targetTexture != null ? 0 : Screen.height * rect.y, pixelWidth, pixelHeight); } }
        public float aspect { get { return m_Aspect > 0 ? m_Aspect : pixelHeight > 0 ? pixelWidth / (float)pixelHeight : 1f; } set { m_Aspect = value; } }

        Matrix4x4 CamToWorld { get { return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one); } }
        // Half extents of the view at distance z from the camera.
        Vector2 Half(float z)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(h * aspect, h);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Rect pr = pixelRect; Vector2 h = Half(s.z);
            float nx = (s.x - pr.x) / pr.width * 2f - 1f, ny = (s.y - pr.y) / pr.height * 2f - 1f;
            return CamToWorld.MultiplyPoint3x4(new Vector3(nx * h.x, ny * h.y, s.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = CamToWorld.inverse.MultiplyPoint3x4(p);
            Rect pr = pixelRect; Vector2 h = Half(l.z);
            if (h.x == 0 || h.y == 0) return new Vector3(pr.x + pr.width / 2, pr.y + pr.height / 2, l.z);
            return new Vector3(pr.x + (l.x / h.x + 1f) / 2f * pr.width, pr.y + (l.y / h.y + 1f) / 2f * pr.height, l.z);
        }
        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 o = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            return new Ray(o, orthographic ? transform.forward : o - transform.position);
        }
        public Vector3 ViewportToScreenPoint(Vector3 v) { Rect pr = pixelRect; return new Vector3(pr.x + v.x * pr.width, pr.y + v.y * pr.height, v.z); }
        public Vector3 ViewportToWorldPoint(Vector3 v) { return ScreenToWorldPoint(ViewportToScreenPoint(v)); }
    }

    public class Renderer : Component
    {
        internal Material[] m_Materials = new Material[0];
        internal bool m_Owned;
        public bool enabled { get; set; } = true;
        // As in Unity, reading material/materials gives this renderer its own copies.
        public Material material { get { return materials[0]; } set { m_Materials = new[] { value }; m_Owned = true; } }
        public Material[] materials
        {
            get
            {
                if (m_Materials.Length == 0) { m_Materials = new[] { new Material((Shader)null) { name = "Default-Diffuse" } }; m_Owned = false; }
                if (!m_Owned) { for (int i = 0; i < m_Materials.Length; i++) if (m_Materials[i] != null) { Material s = m_Materials[i]; m_Materials[i] = new Material(s) { name = s.name + " (Instance)" }; } m_Owned = true; }
                return m_Materials;
            }
            set { m_Materials = (Material[])value.Clone(); m_Owned = true; }
        }
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                Bounds local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                return Physics.WorldBounds(transform.localToWorldMatrix, local.min, local.max);
            }
        }
        internal override void AfterClone(Dictionary<object, object> map) { m_Materials = (Material[])m_Materials.Clone(); m_Owned = false; }
    }
    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh; bool m_Owned;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Owned = false; } }
        public Mesh mesh
        {
            get { if (m_Mesh == null) m_Mesh = new Mesh(); else if (!m_Owned) m_Mesh = (Mesh)Instantiate(m_Mesh); m_Owned = true; return m_Mesh; }
            set { m_Mesh = value; m_Owned = true; }
        }
        internal override void AfterClone(Dictionary<object, object> map) { m_Owned = false; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal virtual void LocalBox(out Vector3 min, out Vector3 max)
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            Bounds b = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
            min = b.min; max = b.max;
        }
        public Bounds bounds { get { Vector3 a, b; LocalBox(out a, out b); return Physics.WorldBounds(transform.localToWorldMatrix, a, b); } }
        public bool Raycast(Ray ray, out RaycastHit hit, float distance)
        {
            hit = new RaycastHit();
            if (!enabled || !gameObject.activeInHierarchy || gameObject.m_IsAsset) return false;
            Vector3 a, b, n; float t; LocalBox(out a, out b);
            Matrix4x4 l2w = transform.localToWorldMatrix, w2l = l2w.inverse;
            Vector3 p;
            if (w2l != Matrix4x4.zero)
            {
                if (!Physics.RayBox(w2l.MultiplyPoint3x4(ray.origin), w2l.MultiplyVector(ray.direction), a, b, out t, out n)) return false;
                p = l2w.MultiplyPoint3x4(w2l.MultiplyPoint3x4(ray.origin) + w2l.MultiplyVector(ray.direction) * t);
                n = l2w.MultiplyVector(n).normalized;
            }
            else
            {
                Bounds wb = bounds;
                if (!Physics.RayBox(ray.origin, ray.direction, wb.min, wb.max, out t, out n)) return false;
                p = ray.origin + ray.direction * t;
            }
            float d = (p - ray.origin).magnitude;
            if (d > distance) return false;
            hit = new RaycastHit { m_Collider = this, point = p, normal = n, distance = d };
            return true;
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override void LocalBox(out Vector3 min, out Vector3 max) { min = center - size * 0.5f; max = center + size * 0.5f; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1, IgnoreRaycastLayer = 4;
        internal static Bounds WorldBounds(Matrix4x4 m, Vector3 a, Vector3 b)
        {
            Bounds r = new Bounds(m.MultiplyPoint3x4(a), Vector3.zero);
            for (int i = 1; i < 8; i++) r.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? b.x : a.x, (i & 2) != 0 ? b.y : a.y, (i & 4) != 0 ? b.z : a.z)));
            return r;
        }
        // Slab test; no hit when the origin is inside the box, as Unity's raycasts.
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = 0; normal = Vector3.zero; t = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax + 1e-6f) return false;
            }
            if (tmin < 0 || float.IsInfinity(tmin)) return false;
            t = tmin; normal[axis] = d[axis] > 0 ? -1 : 1;
            return true;
        }
        public static RaycastHit[] RaycastAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject go in Core.s_Objects.ToArray())
            {
                if (!Object.Alive(go) || !go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0) continue;
                foreach (Component c in go.m_Components.ToArray()) { RaycastHit h; if (c is Collider col && Object.Alive(col) && col.Raycast(ray, out h, distance)) hits.Add(h); }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return RaycastAll(new Ray(origin, direction), distance, layerMask); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] h = RaycastAll(ray, distance, layerMask);
            hit = h.Length > 0 ? h[0] : new RaycastHit();
            return h.Length > 0;
        }
        public static bool Raycast(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { RaycastHit h; return Raycast(ray, out h, distance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Raycast(new Ray(origin, direction), out hit, distance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, distance, layerMask); }
    }
}
