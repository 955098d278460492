// Stand-in for DOTween (DG.Tweening.TweenSettingsExtensions, TweenExtensions): the chainable settings, callbacks and controls of a tween.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t) where T : Tween { return SetAutoKill(t, true); }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null && t.m_active && !t.m_creationLocked) t.m_autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween { if (t != null && t.m_active) t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null && t.m_active) t.target = target; return t; }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t == null || !t.m_active || t.m_creationLocked) return t;
            t.m_loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            return t;
        }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.m_active || t.m_creationLocked) return t;
            SetLoops(t, loops);
            t.m_loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null || !t.m_active) return t;
            t.m_easeType = ease;
            t.m_easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
            t.m_easePeriod = DOTween.defaultEasePeriod;
            return t;
        }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t == null || !t.m_active) return t;
            t.m_easeType = ease;
            t.m_easeOvershootOrAmplitude = overshoot;
            return t;
        }
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            if (t == null || !t.m_active) return t;
            t.m_easeType = ease;
            t.m_easeOvershootOrAmplitude = amplitude;
            t.m_easePeriod = period;
            return t;
        }

        public static T SetRecyclable<T>(this T t) where T : Tween { return SetRecyclable(t, true); }
        public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween { if (t != null && t.m_active) t.m_isRecyclable = recyclable; return t; }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { return SetUpdate(t, DOTween.defaultUpdateType, isIndependentUpdate); }
        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween { return SetUpdate(t, updateType, DOTween.defaultTimeScaleIndependent); }
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween
        {
            if (t == null || !t.m_active) return t;
            t.m_updateType = updateType;
            t.m_isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.m_active || t.m_creationLocked) return t;
            t.m_delay = delay > 0f ? delay : 0f;
            t.m_elapsedDelay = 0f;
            t.m_delayComplete = t.m_delay <= 0f;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.m_active) t.m_onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.m_active) t.onPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.m_active) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.m_active) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.m_active) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.m_active) t.onKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { if (s != null && s.m_active) s.DoInsert(t, s.m_duration); return s; }
        public static Sequence Join(this Sequence s, Tween t) { if (s != null && s.m_active) s.DoInsert(t, s.m_lastInsertTime); return s; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { if (s != null && s.m_active) s.DoInsert(t, atPosition); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.m_active && !s.m_creationLocked) { s.m_lastInsertTime = s.m_duration; s.m_duration += interval; }
            return s;
        }
        public static Sequence PrependInterval(this Sequence s, float interval) { if (s != null && s.m_active) s.DoPrependInterval(interval); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { if (s != null && s.m_active) s.DoInsertCallback(callback, s.m_duration); return s; }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { if (s != null && s.m_active) s.DoInsertCallback(callback, atPosition); return s; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) { if (t != null) t.DoKill(complete); }
        public static void Complete(this Tween t) { if (t != null) t.DoComplete(); }
        public static T Play<T>(this T t) where T : Tween { if (t != null) t.DoPlay(); return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.DoPause(); return t; }
        public static void TogglePause(this Tween t) { if (t == null) return; if (t.m_isPlaying) t.DoPause(); else t.DoPlay(); }
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f) { if (t != null) t.DoRestart(includeDelay, changeDelayTo); }
        public static void Rewind(this Tween t, bool includeDelay = true) { if (t != null) t.DoRewind(includeDelay); }
        public static void Goto(this Tween t, float to, bool andPlay = false) { if (t != null) t.DoGoto(to, andPlay); }

        public static bool IsActive(this Tween t) { return t != null && t.m_active; }
        public static bool IsPlaying(this Tween t) { return t != null && t.m_active && t.m_isPlaying; }
        public static bool IsComplete(this Tween t) { return t != null && t.m_active && t.m_isComplete; }
        public static int CompletedLoops(this Tween t) { return t != null && t.m_active ? t.m_completedLoops : 0; }
        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.m_active) return 0f;
            return includeLoops ? (t.m_loops < 0 ? float.PositiveInfinity : t.m_duration * t.m_loops) : t.m_duration;
        }
        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.m_active) return 0f;
            return includeLoops ? (float)t.m_fullPosition : t.m_position;
        }

        // Coroutine wait (yield return tween.WaitForCompletion()): holds while the tween is alive and not complete.
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            if (t == null || !t.m_active) return null;
            // This gives a CustomYieldInstruction that the caller's own coroutine polls, where
            // DOTween's parameterless WaitForCompletion starts a coroutine on its own component
            // and returns that as a YieldInstruction.
            return new WaitForTweenCompletion(t);
        }

        private sealed class WaitForTweenCompletion : CustomYieldInstruction
        {
            private readonly Tween m_tween;
            public WaitForTweenCompletion(Tween t) { m_tween = t; }
            public override bool keepWaiting { get { return m_tween.m_active && !m_tween.m_isComplete; } }
        }
    }
}
