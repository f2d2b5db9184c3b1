// Stand-in for Unity's engine (UnityEngine): legacy Animation and AudioSource as plain state advanced
// by game time. A clip plays for its length; when play passes an AnimationEvent's time, the event's
// function is sent to the components of the GameObject, as Unity does. No sound is made.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public sealed class AnimationEvent
    {
        public float time, floatParameter;
        public string functionName = "", stringParameter = "";
        public int intParameter;
        public Object objectReferenceParameter;
        public SendMessageOptions messageOptions;
        public AnimationState animationState { get; internal set; }
    }

    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        // Settable here (Unity derives it from the curves): prefab builders give each clip its length.
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationEvent[] events { get { return m_Events.ToArray(); } set { m_Events.Clear(); m_Events.AddRange(value); } }
        public void AddEvent(AnimationEvent e) { m_Events.Add(e); }
    }

    public sealed class AnimationState
    {
        internal float m_Prev;
        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        internal AnimationState Copy() { return new AnimationState { name = name, clip = clip, speed = speed, layer = layer, wrapMode = wrapMode }; }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> m_States = new List<AnimationState>();
        List<AnimationState> m_Queue = new List<AnimationState>();
        public AnimationClip clip;
        public bool playAutomatically = true, animatePhysics;
        public WrapMode wrapMode;

        public AnimationState this[string name] { get { return m_States.Find(s => s.name == name); } }
        public bool isPlaying { get { return m_States.Exists(s => s.enabled); } }
        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }
        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_States.Add(new AnimationState { name = newName, clip = clip });
            if (this.clip == null) this.clip = clip;
        }
        /// <summary>
        /// Unity makes a clip from frames firstFrame to lastFrame, with a loop frame if asked; this
        /// stub ignores those arguments and adds the whole clip under newName.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame) { AddClip(clip, newName); }
        public void RemoveClip(string name) { m_States.RemoveAll(s => s.name == name); }
        public void RemoveClip(AnimationClip clip) { m_States.RemoveAll(s => s.clip == clip); }

        AnimationState StateFor(string name)
        {
            if (name == null && clip != null) { name = clip.name; if (this[name] == null) AddClip(clip, name); }
            AnimationState s = name != null ? this[name] : null;
            if (s == null) Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
            return s;
        }
        public bool Play() { return Play(null, PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode) { return Play(null, mode); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = StateFor(animation);
            if (s == null) return false;
            foreach (AnimationState o in m_States) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.enabled = false; o.time = 0; }
            m_Queue.Clear();
            Start(s);
            return true;
        }
        void Start(AnimationState s) { s.enabled = true; s.time = 0; s.m_Prev = -1e-4f; }
        public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
        public AnimationState PlayQueued(string animation, QueueMode queue) { return PlayQueued(animation, queue, PlayMode.StopSameLayer); }
        public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
        {
            AnimationState s = StateFor(animation);
            if (s == null) return null;
            if (queue == QueueMode.PlayNow || !isPlaying) Play(animation, mode); else m_Queue.Add(s);
            return s;
        }
        public void Stop() { foreach (AnimationState s in m_States) { s.enabled = false; s.time = 0; } m_Queue.Clear(); }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

        internal override void EngineAwake() { if (playAutomatically && clip != null) Play(); }
        internal override void AfterClone(Dictionary<object, object> map)
        {
            m_States = m_States.ConvertAll(s => s.Copy());
            m_Queue = new List<AnimationState>();
        }
        internal override void Advance(float dt)
        {
            foreach (AnimationState s in m_States.ToArray())
            {
                if (!s.enabled) continue;
                WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : s.clip != null && s.clip.wrapMode != WrapMode.Default ? s.clip.wrapMode : wrapMode;
                float len = s.length, t = s.time + dt * s.speed;
                // PingPong is treated as Loop here: play restarts from zero each cycle instead of
                // running backward as in Unity.
                bool loop = mode == WrapMode.Loop || mode == WrapMode.PingPong;
                for (int guard = 0; guard < 1000; guard++)
                {
                    float end = len > 0 ? Math.Min(t, len) : t;
                    Fire(s, s.m_Prev, end);
                    if (!s.enabled || !Alive(this)) break;
                    if (t < len || len <= 0 && loop) { s.time = t; s.m_Prev = t; break; }
                    if (loop) { t -= len; s.m_Prev = -1e-4f; continue; }
                    if (mode == WrapMode.ClampForever) { s.time = len; s.m_Prev = len; break; }
                    s.enabled = false; s.time = 0;
                    // Unlike Unity, whose CompleteOthers queue waits until every other animation
                    // has stopped, the next queued state starts as soon as any one non-looping
                    // state ends, and always with StopSameLayer.
                    if (m_Queue.Count > 0) { AnimationState n = m_Queue[0]; m_Queue.RemoveAt(0); Play(n.name); }
                    break;
                }
            }
        }
        void Fire(AnimationState s, float from, float to)
        {
            if (s.clip == null || to <= from) return;
            foreach (AnimationEvent e in s.clip.events)
            {
                if (e.time <= from || e.time > to) continue;
                e.animationState = s;
                if (!Core.Send(gameObject, e.functionName, e, false) && e.messageOptions == SendMessageOptions.RequireReceiver)
                    Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + s.name + "' has no receiver!");
            }
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, time, minDistance = 1f, maxDistance = 500f, panLevel = 1f;
        public bool loop, mute, playOnAwake = true, ignoreListenerVolume, bypassEffects;
        public bool isPlaying { get { return m_Playing; } }
        public void Play() { if (clip == null) return; m_Playing = true; time = 0; }
        /// <summary>
        /// The delay is ignored: the clip starts at once, where Unity would wait that many samples.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void Stop() { m_Playing = false; time = 0; }
        internal override void EngineAwake() { if (playOnAwake) Play(); }
        internal override void Advance(float dt)
        {
            if (!m_Playing || clip == null) return;
            time += dt * Math.Abs(pitch);
            if (time < clip.length) return;
            if (loop && clip.length > 0) time %= clip.length; else if (!loop) Stop();
        }
    }

}
