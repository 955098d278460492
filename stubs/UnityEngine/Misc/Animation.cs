// Stand-in for Unity's Animator, Animation, AnimationClip, AnimationState and AnimatorStateInfo: parameters, states and speed kept as state (no animation is evaluated).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // State that belongs to one component: a component copied field by field (Instantiate) gets its own copy on first use.
    internal sealed class Owned<T> where T : class
    {
        private object m_owner;
        private T m_value;

        internal static T Of(ref Owned<T> field, object owner, Func<T> create, Func<T, T> copy)
        {
            if (field == null) field = new Owned<T> { m_owner = owner, m_value = create() };
            else if (!ReferenceEquals(field.m_owner, owner)) field = new Owned<T> { m_owner = owner, m_value = copy(field.m_value) };
            return field.m_value;
        }
        internal static Dictionary<TK, TV> Map<TK, TV>(ref Owned<Dictionary<TK, TV>> field, object owner)
        {
            return Owned<Dictionary<TK, TV>>.Of(ref field, owner, () => new Dictionary<TK, TV>(), d => new Dictionary<TK, TV>(d));
        }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }
        public Bounds localBounds { get; set; }
        /// <summary>
        /// This is always true, and SetCurve, ClearCurves and AddEvent keep nothing. In Unity,
        /// empty is true only while the clip has no curves and no events.
        /// </summary>
        public bool empty { get { return true; } }
        public void SampleAnimation(GameObject go, float time) { }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
        public void ClearCurves() { }
        public void EnsureQuaternionContinuity() { }
        public void AddEvent(AnimationEvent evt) { }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_fullPathHash, m_shortNameHash;
        internal float m_normalizedTime, m_length, m_speed;
        internal bool m_loop;

        public int fullPathHash { get { return m_fullPathHash; } }
        public int shortNameHash { get { return m_shortNameHash; } }
        public int nameHash { get { return m_shortNameHash; } }
        public float normalizedTime { get { return m_normalizedTime; } }
        public float length { get { return m_length; } }
        public float speed { get { return m_speed; } }
        public float speedMultiplier { get { return 1f; } }
        public int tagHash { get { return 0; } }
        public bool loop { get { return m_loop; } }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_fullPathHash || h == m_shortNameHash; }
        /// <summary>
        /// This is always false and tagHash is always 0, whereas Unity matches the tag set on the
        /// state in the controller.
        /// </summary>
        public bool IsTag(string tag) { return false; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get { return null; } }
        public float weight { get { return 0f; } }
    }

    public class Animator : Behaviour
    {
        private Owned<Dictionary<int, object>> m_params;
        private Owned<Dictionary<int, AnimatorStateInfo>> m_states;
        private Owned<Dictionary<int, float>> m_layerWeights;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool isInitialized { get { return gameObject != null && gameObject.activeInHierarchy; } }
        public bool hasBoundPlayables { get { return runtimeAnimatorController != null; } }
        public bool isHuman { get { return false; } }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public int layerCount { get { return 1; } }
        public bool fireEvents { get; set; } = true;
        public Vector3 deltaPosition { get { return Vector3.zero; } }
        public Quaternion deltaRotation { get { return Quaternion.identity; } }
        public Vector3 velocity { get { return Vector3.zero; } }
        public Vector3 rootPosition { get { return transform != null ? transform.position : Vector3.zero; } set { } }
        public Quaternion rootRotation { get { return transform != null ? transform.rotation : Quaternion.identity; } set { } }
        /// <summary>
        /// The list is built from the stored parameter map. Each name is the hash written as a
        /// number, and only ids set at least once appear. A trigger cleared by ResetTrigger holds
        /// null and is listed as Trigger. Unity lists the parameters declared in the controller,
        /// with their real names.
        /// </summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (KeyValuePair<int, object> p in Params)
                    list.Add(new AnimatorControllerParameter
                    {
                        name = p.Key.ToString(),
                        type = p.Value is bool ? AnimatorControllerParameterType.Bool : p.Value is int ? AnimatorControllerParameterType.Int : p.Value is float ? AnimatorControllerParameterType.Float : AnimatorControllerParameterType.Trigger
                    });
                return list.ToArray();
            }
        }
        public int parameterCount { get { return Params.Count; } }

        private Dictionary<int, object> Params { get { return Owned<object>.Map(ref m_params, this); } }
        private Dictionary<int, AnimatorStateInfo> States { get { return Owned<object>.Map(ref m_states, this); } }

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint crc = 0xFFFFFFFFu;
                foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
                return (int)(crc ^ 0xFFFFFFFFu);
            }
        }

        private sealed class TriggerSet { }
        private static readonly object s_trigger = new TriggerSet();

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// Any id is accepted and added, unlike Unity, which warns and ignores a parameter the
        /// controller does not declare. The trigger stays set until ResetTrigger or Rebind.
        /// </summary>
        public void SetTrigger(int id) { Params[id] = s_trigger; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { Params[id] = null; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Params[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { object v; return Params.TryGetValue(id, out v) && (v is bool b ? b : ReferenceEquals(v, s_trigger)); }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Params[id] = value; }
        /// <summary>
        /// dampTime and deltaTime are ignored and the value is stored at once, whereas Unity moves
        /// the parameter toward it over time.
        /// </summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { Params[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { object v; return Params.TryGetValue(id, out v) && v is float f ? f : 0f; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Params[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { object v; return Params.TryGetValue(id, out v) && v is int i ? i : 0; }
        internal bool IsTriggerSet(int id) { object v; return Params.TryGetValue(id, out v) && ReferenceEquals(v, s_trigger); }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
        /// <summary>
        /// This stores a state with length 1 and the given normalized time, which never advances
        /// because Update does nothing. Layer -1 is stored as layer 0.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            States[Math.Max(layer, 0)] = new AnimatorStateInfo { m_fullPathHash = stateNameHash, m_shortNameHash = stateNameHash, m_normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime, m_length = 1f, m_speed = speed };
        }
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f) { Play(stateName, layer, fixedTime); }
        /// <summary>
        /// Cross-fades jump straight to the state with no transition, so IsInTransition stays false
        /// and GetNextAnimatorStateInfo returns default.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) { Play(stateHashName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { Play(stateName, layer, fixedTimeOffset); }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { AnimatorStateInfo s; States.TryGetValue(layerIndex, out s); return s; }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
        public bool IsInTransition(int layerIndex) { return false; }
        /// <summary>
        /// This is true only for the last state played on that layer, unlike Unity, which checks
        /// whether the controller contains the state.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) { return States.TryGetValue(layerIndex, out AnimatorStateInfo s) && s.m_fullPathHash == stateID; }
        public float GetLayerWeight(int layerIndex) { float w; return Owned<object>.Map(ref m_layerWeights, this).TryGetValue(layerIndex, out w) ? w : layerIndex == 0 ? 1f : 0f; }
        public void SetLayerWeight(int layerIndex, float weight) { Owned<object>.Map(ref m_layerWeights, this)[layerIndex] = weight; }
        public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }
        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : null; }
        /// <summary>
        /// Parameters are removed rather than reset to controller defaults, and layer weights are
        /// kept.
        /// </summary>
        public void Rebind() { Params.Clear(); States.Clear(); }
        /// <summary>
        /// This evaluates nothing, unlike Unity, which steps the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        public void StopPlayback() { }
        public void StartPlayback() { }
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }
    }

    public class Avatar : Object { public bool isValid { get { return false; } } public bool isHuman { get { return false; } } }
    public enum HumanBodyBones { Hips = 0, Spine = 7, Chest = 8, Neck = 9, Head = 10, LastBone = 55 }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; length = clip != null ? clip.length : 0f; }
        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
        public float speed { get; set; } = 1f;
        public float normalizedSpeed { get { return length > 0f ? speed / length : 0f; } set { speed = value * length; } }
        public float length { get; private set; }
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public void AddMixingTransform(Transform mix) { }
        public void AddMixingTransform(Transform mix, bool recursive) { }
        public void RemoveMixingTransform(Transform mix) { }
    }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    public sealed class Animation : Behaviour, IEnumerable
    {
        private Owned<List<AnimationState>> m_states;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public Bounds localBounds { get; set; }
        public bool isPlaying { get { foreach (AnimationState s in States) if (s.enabled) return true; return false; } }
        public int GetClipCount() { return States.Count; }

        private List<AnimationState> States
        {
            get
            {
                return Owned<List<AnimationState>>.Of(ref m_states, this,
                    () => clip != null ? new List<AnimationState> { new AnimationState(clip, clip.name) } : new List<AnimationState>(),
                    l => l.ConvertAll(s => new AnimationState(s.clip, s.name) { wrapMode = s.wrapMode, speed = s.speed, layer = s.layer }));
            }
        }

        public AnimationState this[string name] { get { foreach (AnimationState s in States) if (s.name == name) return s; return null; } }
        public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }

        public void AddClip(AnimationClip clip, string newName) { RemoveClip(newName); States.Add(new AnimationState(clip, newName)); }
        /// <summary>
        /// firstFrame, lastFrame and addLoopFrame are ignored, and the whole clip is added.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame) { AddClip(clip, newName); }
        public void RemoveClip(string clipName) { States.RemoveAll(s => s.name == clipName); }
        public void RemoveClip(AnimationClip clip) { States.RemoveAll(s => s.clip == clip); }

        public bool Play() { return Play(PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode) { return clip != null ? Play(clip.name, mode) : States.Count > 0 && Play(States[0].name, mode); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        /// <summary>
        /// The state is enabled at weight 1, but its time never advances. It therefore counts as
        /// playing until Stop, even where Unity would have ended a non-looping clip.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState st = this[animation];
            if (st == null) return false;
            foreach (AnimationState s in States) if (s != st && (mode == PlayMode.StopAll || s.layer == st.layer)) { s.enabled = false; s.time = 0f; }
            st.enabled = true;
            st.weight = 1f;
            return true;
        }
        /// <summary>
        /// The animation plays at once instead of waiting for the current animations to finish, as
        /// Unity's queue does.
        /// </summary>
        public void PlayQueued(string animation) { Play(animation); }
        public AnimationState PlayQueued(string animation, QueueMode queue) { Play(animation); return this[animation]; }
        public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode) { Play(animation, mode); return this[animation]; }
        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
        public void Blend(string animation) { Play(animation); }
        /// <summary>
        /// targetWeight and fadeLength are ignored and other states on the same layer are stopped.
        /// Unity's Blend fades toward targetWeight and leaves other animations playing.
        /// </summary>
        public void Blend(string animation, float targetWeight, float fadeLength = 0.3f) { Play(animation); }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }
        public void Stop() { foreach (AnimationState s in States) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (AnimationState s in States) s.time = 0f; }
        public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0f; }
        public void Sample() { }
    }
}
