// Stand-in for Unity's PlayableDirector, PlayableAsset, PlayableBinding, PropertyName and ExposedReference: a director plays its asset for the asset's duration in game time (no timeline is evaluated).
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's playables API. A director tracks play state and time for its asset's
    /// duration on the game or unscaled clock, and it resolves exposed references and bindings from
    /// its own tables without evaluating any graph.
    /// </summary>
    public struct PropertyName : IEquatable<PropertyName>
    {
        internal int id;
        public PropertyName(string name) { id = name == null ? 0 : Shader.PropertyToID(name) + 1; m_name = name; }
        private readonly string m_name;
        public static bool IsNullOrEmpty(PropertyName prop) { return prop.id == 0; }
        public bool Equals(PropertyName other) { return id == other.id; }
        public override bool Equals(object other) { return other is PropertyName p && Equals(p); }
        public override int GetHashCode() { return id; }
        public override string ToString() { return m_name ?? "Null"; }
        public static bool operator ==(PropertyName lhs, PropertyName rhs) { return lhs.id == rhs.id; }
        public static bool operator !=(PropertyName lhs, PropertyName rhs) { return lhs.id != rhs.id; }
        public static implicit operator PropertyName(string name) { return new PropertyName(name); }
        public static implicit operator PropertyName(int id) { return new PropertyName { id = id }; }
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;
        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                bool valid;
                Object o = resolver.GetReferenceValue(exposedName, out valid);
                if (valid) return o as T;
            }
            return defaultValue as T;
        }
    }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
        void ClearReferenceValue(PropertyName id);
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1, Delayed = 2 }
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }
    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }
    public enum DataStreamType { Animation = 0, Audio = 1, Texture = 2, None = 3 }

    public struct PlayableBinding
    {
        public static readonly PlayableBinding[] None = new PlayableBinding[0];
        public const double DefaultDuration = double.PositiveInfinity;
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
        public Type outputTargetType { get; set; }
    }

    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration { get { return 0d; } }
        public virtual IEnumerable<PlayableBinding> outputs { get { return PlayableBinding.None; } }
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        private Owned<Dictionary<Object, Object>> m_bindings;
        private Owned<Dictionary<PropertyName, Object>> m_references;
        private PlayableAsset m_asset;
        private PlayState m_state;
        private double m_time;
        private float m_lastUpdate;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset
        {
            // Creates an empty asset when none is set, unlike Unity, which returns null.
            get { if (m_asset == null) m_asset = ScriptableObject.CreateInstance<PlayableAsset>(); return m_asset; }
            set { m_asset = value; }
        }
        public bool playOnAwake { get; set; } = true;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public double initialTime { get; set; }
        public double duration { get { return m_asset != null ? m_asset.duration : 0d; } }
        /// <summary>
        /// Time advances only when time or state is read, by the clock change since the last read.
        /// </summary>
        public double time { get { Advance(); return m_time; } set { m_time = value; } }
        public PlayState state { get { Advance(); return m_state; } }

        /// <summary>
        /// DSPClock is read from the unscaled game clock here, whereas Unity uses the audio DSP
        /// clock.
        /// </summary>
        private float Now { get { return timeUpdateMode == DirectorUpdateMode.UnscaledGameTime || timeUpdateMode == DirectorUpdateMode.DSPClock ? Time.unscaledTime : Time.time; } }

        private void Advance()
        {
            if (m_state != PlayState.Playing || timeUpdateMode == DirectorUpdateMode.Manual) return;
            float now = Now;
            m_time += now - m_lastUpdate;
            m_lastUpdate = now;
            if (m_time > duration)
            {
                switch (extrapolationMode)
                {
                    case DirectorWrapMode.Loop: m_time = duration > 0d ? m_time % duration : 0d; break;
                    case DirectorWrapMode.Hold: m_time = duration; break;
                    default: m_time = 0d; m_state = PlayState.Paused; stopped?.Invoke(this); break;
                }
            }
        }

        public void Play() { m_time = m_state == PlayState.Playing ? m_time : initialTime; m_state = PlayState.Playing; m_lastUpdate = Now; played?.Invoke(this); }
        public void Play(PlayableAsset asset) { playableAsset = asset; Play(); }
        public void Play(PlayableAsset asset, DirectorWrapMode mode) { extrapolationMode = mode; Play(asset); }
        public void Stop() { bool was = m_state == PlayState.Playing; m_state = PlayState.Paused; m_time = initialTime; if (was) stopped?.Invoke(this); }
        public void Pause() { Advance(); m_state = PlayState.Paused; paused?.Invoke(this); }
        public void Resume() { if (m_state != PlayState.Playing) { m_state = PlayState.Playing; m_lastUpdate = Now; } }
        /// <summary>
        /// These do nothing here, whereas Unity evaluates or rebuilds the playable graph.
        /// </summary>
        public void Evaluate() { }
        public void RebuildGraph() { }
        public void DeferredEvaluate() { }

        public void SetGenericBinding(Object key, Object value) { if (!ReferenceEquals(key, null)) Owned<object>.Map(ref m_bindings, this)[key] = value; }
        public Object GetGenericBinding(Object key) { Object v; return !ReferenceEquals(key, null) && Owned<object>.Map(ref m_bindings, this).TryGetValue(key, out v) ? v : null; }
        public void ClearGenericBinding(Object key) { if (!ReferenceEquals(key, null)) Owned<object>.Map(ref m_bindings, this).Remove(key); }
        public void SetReferenceValue(PropertyName id, Object value) { Owned<object>.Map(ref m_references, this)[id] = value; }
        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            Object v;
            idValid = Owned<object>.Map(ref m_references, this).TryGetValue(id, out v);
            return v;
        }
        public void ClearReferenceValue(PropertyName id) { Owned<object>.Map(ref m_references, this).Remove(id); }
    }
}

namespace UnityEngine.Timeline
{
    public class TimelineClip
    {
        public Object asset { get; set; }
        public string displayName { get; set; }
        public double start { get; set; }
        public double duration { get; set; }
        public double end { get { return start + duration; } }
        public TrackAsset parentTrack { get; internal set; }
    }

    public class TrackAsset : Playables.PlayableAsset
    {
        private readonly List<TimelineClip> m_clips = new List<TimelineClip>();
        public bool muted { get; set; }
        public IEnumerable<TimelineClip> GetClips() { return m_clips.ToArray(); }
        public TimelineClip CreateDefaultClip() { var c = new TimelineClip { parentTrack = this, duration = 5d, displayName = name }; m_clips.Add(c); return c; }
        public override double duration { get { double d = 0d; foreach (TimelineClip c in m_clips) d = Math.Max(d, c.end); return d; } }
        public override IEnumerable<Playables.PlayableBinding> outputs { get { yield return new Playables.PlayableBinding { streamName = name, sourceObject = this }; } }
    }

    public class TimelineAsset : Playables.PlayableAsset
    {
        private readonly List<TrackAsset> m_tracks = new List<TrackAsset>();
        public int outputTrackCount { get { return m_tracks.Count; } }
        public IEnumerable<TrackAsset> GetOutputTracks() { return m_tracks.ToArray(); }
        public T CreateTrack<T>(TrackAsset parent, string name) where T : TrackAsset, new()
        {
            T t = ScriptableObject.CreateInstance<T>();
            t.name = name ?? typeof(T).Name;
            m_tracks.Add(t);
            return t;
        }
        public override double duration { get { double d = 0d; foreach (TrackAsset t in m_tracks) d = Math.Max(d, t.duration); return d; } }
        public override IEnumerable<Playables.PlayableBinding> outputs { get { foreach (TrackAsset t in m_tracks) foreach (Playables.PlayableBinding b in t.outputs) yield return b; } }
    }
}
