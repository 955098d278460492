// Stand-in for DOTween (DG.Tweening.DOTween): global settings, tween creation and control by target or id, and the manager on the engine's frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static float timeScale = 1f;
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod = 0f;
        public static bool defaultAutoKill = true;
        public static LoopType defaultLoopType = LoopType.Restart;
        public static bool defaultTimeScaleIndependent = false;
        public static UpdateType defaultUpdateType = UpdateType.Normal;
        public static bool defaultRecyclable = false;

        public static Sequence Sequence() { return new Sequence(); }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) { return ApplyTo(FloatPlugin.Instance, getter, setter, endValue, duration); }
        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) { return ApplyTo(IntPlugin.Instance, getter, setter, endValue, duration); }
        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) { return ApplyTo(Vector2Plugin.Instance, getter, setter, endValue, duration); }
        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) { return ApplyTo(Vector3Plugin.Instance, getter, setter, endValue, duration); }
        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) { return ApplyTo(ColorPlugin.Instance, getter, setter, endValue, duration); }

        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            TweenerCore<Color, Color, ColorOptions> t = ApplyTo(ColorPlugin.Instance, getter, setter, new Color(0f, 0f, 0f, endValue), duration);
            t.plugOptions.alphaOnly = true;
            return t;
        }

        internal static TweenerCore<T1, T2, TO> ApplyTo<T1, T2, TO>(TweenPlugin<T1, T2, TO> plugin, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration) where TO : struct
        {
            return new TweenerCore<T1, T2, TO> { m_plugin = plugin, getter = getter, setter = setter, endValue = endValue, m_duration = Math.Max(duration, 0f) };
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int n = 0;
            foreach (Tween t in TweenManager.Matching(targetOrId)) { t.DoKill(complete); n++; }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (Tween t in TweenManager.Matching(null)) { t.DoKill(complete); n++; }
            return n;
        }

        public static int Complete(object targetOrId)
        {
            if (targetOrId == null) return 0;
            int n = 0;
            foreach (Tween t in TweenManager.Matching(targetOrId)) if (t.DoComplete()) n++;
            return n;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            if (targetOrId == null) return false;
            foreach (Tween t in TweenManager.Matching(targetOrId))
                if (!alsoCheckIfIsPlaying || (t.m_isPlaying && !t.m_isComplete)) return true;
            return false;
        }
    }

    // Keeps the live root tweens and steps them once per frame, after every MonoBehaviour.Update.
    internal static class TweenManager
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();

        static TweenManager() { Engine.FrameUpdate += Update; }

        internal static void Add(Tween t) { s_tweens.Add(t); }

        // For the engine's Reset between runs: drops every tween without callbacks and restores the global settings.
        internal static void Reset()
        {
            foreach (Tween t in s_tweens) { t.m_active = false; t.m_isPlaying = false; }
            s_tweens.Clear();
            DOTween.timeScale = 1f;
            DOTween.defaultEaseType = Ease.OutQuad;
            DOTween.defaultEaseOvershootOrAmplitude = 1.70158f;
            DOTween.defaultEasePeriod = 0f;
            DOTween.defaultAutoKill = true;
            DOTween.defaultLoopType = LoopType.Restart;
            DOTween.defaultTimeScaleIndependent = false;
            DOTween.defaultUpdateType = UpdateType.Normal;
            DOTween.defaultRecyclable = false;
        }

        internal static List<Tween> Matching(object targetOrId)
        {
            List<Tween> res = new List<Tween>();
            foreach (Tween t in s_tweens)
            {
                if (!t.m_active || t.IsSequenced) continue;
                if (targetOrId == null || ReferenceEquals(t.target, targetOrId) || Equals(t.id, targetOrId)) res.Add(t);
            }
            return res;
        }

        private static void Update()
        {
            int count = s_tweens.Count;
            for (int i = 0; i < count; i++)
            {
                Tween t = s_tweens[i];
                if (!t.m_active || t.IsSequenced) continue;
                if (t.target is UnityEngine.Object uo && uo == null) { t.DoKill(); continue; }
                // Late and Fixed tweens are stepped here along with Normal ones, once per frame
                // after Update, whereas DOTween steps them in LateUpdate and FixedUpdate.
                if (!t.m_isPlaying || t.m_updateType == UpdateType.Manual) continue;
                float dt = (t.m_isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * DOTween.timeScale * t.timeScale;
                t.Advance(dt);
            }
            s_tweens.RemoveAll(t => !t.m_active || t.IsSequenced);
        }
    }
}
