// Stand-in for Unity's engine (UnityEngine): Input (touches, mouse mirroring touch 0, buttons, keys),
// fed frame by frame from the host's queued taps, drags, pinches and key presses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        internal int m_FingerId; internal Vector2 m_Position, m_Delta; internal TouchPhase m_Phase;
        public int fingerId { get { return m_FingerId; } }
        public Vector2 position { get { return m_Position; } }
        /// <summary>
        /// Unity gives the time since this touch last changed; this stub gives the frame's
        /// Time.deltaTime for every touch.
        /// </summary>
        public float deltaTime { get { return Time.deltaTime; } }
        public TouchPhase phase { get { return m_Phase; } }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        sealed class Step { public readonly List<KeyValuePair<int, Vector2>> points = new List<KeyValuePair<int, Vector2>>(); public TouchPhase phase; public KeyCode key; }
        static readonly Queue<Step> s_Queue = new Queue<Step>();
        static Touch[] s_Touches = new Touch[0];
        static readonly Dictionary<int, Vector2> s_Last = new Dictionary<int, Vector2>();
        static Vector3 s_Mouse;
        static KeyCode s_Key, s_KeyUp, s_PendingUp;
        // A native view over the whole game (an SDK's full-screen ad): while it is up it takes the
        // touches, and a touch that ends on it calls it once; the game sees none of them.
        internal static Action s_Overlay;
        static bool s_OverlayTouch;

        internal static void Reset() { s_Queue.Clear(); s_Touches = new Touch[0]; s_Last.Clear(); s_Mouse = Vector3.zero; s_Key = s_KeyUp = s_PendingUp = KeyCode.None; s_Overlay = null; s_OverlayTouch = false; }
        static void Enqueue(TouchPhase phase, params Vector2[] guiPoints)
        {
            Step s = new Step { phase = phase };
            for (int i = 0; i < guiPoints.Length; i++) s.points.Add(new KeyValuePair<int, Vector2>(i, guiPoints[i]));
            s_Queue.Enqueue(s);
        }
        internal static void Tap(float x, float y) { Vector2 p = new Vector2(x, y); Enqueue(TouchPhase.Began, p); Enqueue(TouchPhase.Ended, p); }
        internal static void Drag(float x1, float y1, float x2, float y2, int steps)
        {
            Vector2 a = new Vector2(x1, y1), b = new Vector2(x2, y2);
            Enqueue(TouchPhase.Began, a);
            for (int i = 1; i <= steps; i++) Enqueue(TouchPhase.Moved, Vector2.Lerp(a, b, (float)i / steps));
            Enqueue(TouchPhase.Ended, b);
        }
        internal static void Pinch(float x, float y, float from, float to, int steps)
        {
            for (int i = 0; i <= steps + 1; i++)
            {
                float d = Mathf.Lerp(from, to, Math.Min(i, steps) / (float)Math.Max(steps, 1)) / 2f;
                Enqueue(i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved, new Vector2(x - d, y), new Vector2(x + d, y));
            }
        }
        internal static void PressKey(KeyCode key) { s_Queue.Enqueue(new Step { key = key }); }

        internal static void BeginFrame()
        {
            s_KeyUp = s_PendingUp; s_PendingUp = KeyCode.None; s_Key = KeyCode.None;
            GUI.s_Press = GUI.s_Release = null;
            Step s = s_Queue.Count > 0 ? s_Queue.Dequeue() : null;
            if (s == null || s.key != KeyCode.None) { s_Touches = new Touch[0]; if (s != null) s_Key = s_PendingUp = s.key; return; }
            if (s.phase == TouchPhase.Began) s_OverlayTouch = s_Overlay != null;
            if (s_OverlayTouch)
            {
                s_Touches = new Touch[0];
                if (s.phase == TouchPhase.Ended) { Action tapped = s_Overlay; s_Overlay = null; s_OverlayTouch = false; if (tapped != null) tapped(); }
                return;
            }
            s_Touches = new Touch[s.points.Count];
            for (int i = 0; i < s.points.Count; i++)
            {
                int id = s.points[i].Key; Vector2 g = s.points[i].Value, p = new Vector2(g.x, Screen.height - g.y), last;
                TouchPhase ph = s.phase;
                if (ph == TouchPhase.Moved && s_Last.TryGetValue(id, out last) && last == p) ph = TouchPhase.Stationary;
                s_Touches[i] = new Touch { m_FingerId = id, m_Position = p, m_Phase = ph, m_Delta = ph == TouchPhase.Began || !s_Last.TryGetValue(id, out last) ? Vector2.zero : p - last };
                s_Last[id] = p;
                if (id == 0)
                {
                    s_Mouse = p;
                    if (ph == TouchPhase.Began) GUI.s_Press = g;
                    if (ph == TouchPhase.Ended) GUI.s_Release = g;
                }
            }
        }

        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }
        public static Vector3 mousePosition { get { return s_Mouse; } }
        static TouchPhase? Phase0 { get { foreach (Touch t in s_Touches) if (t.m_FingerId == 0) return t.m_Phase; return null; } }
        public static bool GetMouseButton(int button) { TouchPhase? p = Phase0; return button == 0 && p != null && p != TouchPhase.Ended && p != TouchPhase.Canceled; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && Phase0 == TouchPhase.Began; }
        /// <summary>
        /// Only Fire1 can read true here, and any other name gives false, while Unity throws for a
        /// button name that is not set up in its input manager.
        /// </summary>
        public static bool GetButtonDown(string name) { return name == "Fire1" && GetMouseButtonDown(0); }
        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && s_Key == key || key == KeyCode.Mouse0 && GetMouseButtonDown(0); }
        /// <summary>
        /// Names are parsed as KeyCode member names, ignoring case, so Unity key names such as up
        /// or left shift give false here, and an unknown name gives false where Unity throws.
        /// </summary>
        public static bool GetKeyDown(string name) { KeyCode k; return Enum.TryParse(name, true, out k) && GetKeyDown(k); }
    }
}
