// Stand-in for Unity's AudioSource, AudioClip, AudioListener and UnityEngine.Audio mixers: play state, volumes and mixer parameters kept as state (no sound is produced).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public sealed class AudioClip : Object
    {
        private float[] m_data;

        private AudioClip() { samples = 44100; channels = 2; frequency = 44100; }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public bool isReadyToPlay { get { return true; } }
        public bool preloadAudioData { get { return true; } }
        public bool loadInBackground { get { return false; } }
        public bool ambisonic { get { return false; } }
        public AudioClipLoadType loadType { get { return AudioClipLoadType.DecompressOnLoad; } }
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { loadState = AudioDataLoadState.Unloaded; return true; }

        private float[] Data { get { if (m_data == null) m_data = new float[Math.Max(samples, 0) * Math.Max(channels, 1)]; return m_data; } }
        public bool GetData(float[] data, int offsetSamples)
        {
            float[] d = Data;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) data[i] = d.Length > 0 ? d[(start + i) % d.Length] : 0f;
            return true;
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            float[] d = Data;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length && d.Length > 0; i++) d[(start + i) % d.Length] = data[i];
            return true;
        }

        /// <summary>
        /// stream is ignored and lengthSamples is not checked, whereas Unity also throws when the
        /// length is 0 or less.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0.");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0.");
            var c = new AudioClip { samples = lengthSamples, channels = channels, frequency = frequency };
            c.name = name;
            return c;
        }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public static void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }
    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public class AudioSource : Behaviour
    {
        private bool m_playing, m_paused;
        private float m_startTime, m_pausedAt, m_pitch = 1f, m_volume = 1f;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_pitch; } set { float t = time; m_pitch = value; if (m_playing) time = t; } }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public bool isVirtual { get { return false; } }

        private float Now { get { return Time.unscaledTime; } }
        /// <summary>
        /// The play position comes from Time.unscaledTime since Play, scaled by the absolute pitch,
        /// so a negative pitch also counts forward and no audio system drives it.
        /// </summary>
        private float Elapsed { get { return ((m_paused ? m_pausedAt : Now) - m_startTime) * Math.Abs(m_pitch); } }

        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_paused || clip == null) return false;
                if (!loop && Elapsed >= clip.length) { m_playing = false; return false; }
                return true;
            }
        }
        public float time
        {
            get
            {
                if (clip == null || !m_playing) return 0f;
                float e = Elapsed, len = clip.length;
                return len <= 0f ? 0f : loop ? e % len : Math.Min(e, len);
            }
            set
            {
                float p = Math.Abs(m_pitch) > 1e-6f ? Math.Abs(m_pitch) : 1f;
                m_startTime = (m_paused ? m_pausedAt : Now) - value / p;
            }
        }
        public int timeSamples
        {
            get { return clip != null ? (int)(time * clip.frequency) : 0; }
            set { if (clip != null) time = (float)value / clip.frequency; }
        }

        public void Play()
        {
            if (clip == null) return;
            m_playing = true; m_paused = false; m_startTime = Now;
        }
        public void Play(ulong delay) { Play(); if (clip != null) m_startTime += (float)delay / clip.frequency; }
        public void PlayDelayed(float delay) { Play(); m_startTime += delay; }
        /// <summary>
        /// dspTime is ignored and playback starts now, while Unity waits until that DSP time.
        /// </summary>
        public void PlayScheduled(double dspTime) { Play(); }
        public void SetScheduledStartTime(double dspTime) { }
        public void SetScheduledEndTime(double dspTime) { }
        /// <summary>
        /// PlayOneShot and PlayClipAtPoint do nothing here, unlike Unity, which plays the clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
        public void Stop() { m_playing = false; m_paused = false; }
        public void Pause() { if (m_playing && !m_paused) { m_paused = true; m_pausedAt = Now; } }
        public void UnPause() { if (m_paused) { m_startTime += Now - m_pausedAt; m_paused = false; } }
        /// <summary>
        /// The output and spectrum buffers are always filled with zeros.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// This follows Time.unscaledTime instead of the audio system's sample clock.
        /// </summary>
        public static double dspTime { get { return Time.unscaledTime; } }
        public static int outputSampleRate { get; set; } = 48000;
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
        public static AudioSpeakerMode driverCapabilities { get { return AudioSpeakerMode.Stereo; } }
    }
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }
}

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode { Normal = 0, UnscaledTime = 1 }

    public class AudioMixer : Object
    {
        private Owned<Dictionary<string, float>> m_params;
        private Owned<Dictionary<string, AudioMixerGroup>> m_groups;
        private Owned<Dictionary<string, AudioMixerSnapshot>> m_snapshots;

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }
        public AudioMixerSnapshot currentSnapshot { get; private set; }

        private Dictionary<string, float> Params { get { return Owned<object>.Map(ref m_params, this); } }

        /// <summary>
        /// Any non-empty name is stored and gives true, whereas Unity returns false for a parameter
        /// the mixer does not expose. GetFloat gives false until that name has been set.
        /// </summary>
        public bool SetFloat(string name, float value) { if (string.IsNullOrEmpty(name)) return false; Params[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return Params.TryGetValue(name ?? "", out value); }
        public bool ClearFloat(string name) { return Params.Remove(name ?? ""); }

        /// <summary>
        /// A Master group is created on first use. When nothing matches, a group named after the
        /// last path part is made, stored and returned, while Unity returns an empty array.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            Dictionary<string, AudioMixerGroup> groups = Owned<object>.Map(ref m_groups, this);
            if (groups.Count == 0) groups["Master"] = new AudioMixerGroup(this, "Master");
            string key = string.IsNullOrEmpty(subPath) ? "Master" : subPath;
            var result = new List<AudioMixerGroup>();
            foreach (KeyValuePair<string, AudioMixerGroup> g in groups)
                if (g.Key.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0) result.Add(g.Value);
            if (result.Count == 0)
            {
                var g = new AudioMixerGroup(this, key.Substring(key.LastIndexOf('/') + 1));
                groups[key] = g;
                result.Add(g);
            }
            return result.ToArray();
        }

        /// <summary>
        /// An unknown name makes and caches a new snapshot instead of returning null as Unity does.
        /// </summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            Dictionary<string, AudioMixerSnapshot> snaps = Owned<object>.Map(ref m_snapshots, this);
            AudioMixerSnapshot s;
            if (!snaps.TryGetValue(name ?? "", out s)) snaps[name ?? ""] = s = new AudioMixerSnapshot(this, name);
            return s;
        }

        /// <summary>
        /// The mixer switches at once to the snapshot with the highest weight, or the first one
        /// when weights is null, instead of blending over timeToReach. TransitionTo likewise
        /// ignores its time.
        /// </summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            int best = -1;
            for (int i = 0; i < snapshots.Length; i++) if (best < 0 || (weights != null && i < weights.Length && weights[i] > weights[best])) best = i;
            if (best >= 0) currentSnapshot = snapshots[best];
        }
        internal void SetSnapshot(AudioMixerSnapshot s) { currentSnapshot = s; }
    }

    public class AudioMixerGroup : Object
    {
        private AudioMixerGroup() { }
        internal AudioMixerGroup(AudioMixer mixer, string name) { audioMixer = mixer; this.name = name; }
        public AudioMixer audioMixer { get; private set; }
    }

    public class AudioMixerSnapshot : Object
    {
        private AudioMixerSnapshot() { }
        internal AudioMixerSnapshot(AudioMixer mixer, string name) { audioMixer = mixer; this.name = name; }
        public AudioMixer audioMixer { get; private set; }
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.SetSnapshot(this); }
    }
}
