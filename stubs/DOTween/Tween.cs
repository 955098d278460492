// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence, a small tween runner on the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    internal enum UpdateMode { Update, Goto }

    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id;
        public object target;
        public TweenCallback onPlay, onPause, onRewind, onUpdate, onStepComplete, onComplete, onKill;
        internal TweenCallback m_onStart;

        internal float m_duration;
        internal int m_loops = 1;
        internal LoopType m_loopType;
        internal float m_delay, m_elapsedDelay;
        internal bool m_delayComplete = true;
        internal Ease m_easeType;
        internal float m_easeOvershootOrAmplitude, m_easePeriod;
        internal bool m_autoKill, m_isRecyclable, m_isIndependentUpdate;
        internal UpdateType m_updateType;
        internal bool m_active = true, m_isPlaying = true, m_isComplete, m_startupDone, m_playedOnce, m_creationLocked;
        internal int m_completedLoops;
        internal float m_position;
        internal double m_fullPosition;
        internal Sequence m_sequenceParent;
        internal float m_sequencedPosition, m_sequencedEndPosition;

        internal Tween(Ease ease)
        {
            m_easeType = ease;
            m_easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
            m_easePeriod = DOTween.defaultEasePeriod;
            m_autoKill = DOTween.defaultAutoKill;
            m_loopType = DOTween.defaultLoopType;
            m_isIndependentUpdate = DOTween.defaultTimeScaleIndependent;
            m_updateType = DOTween.defaultUpdateType;
            m_isRecyclable = DOTween.defaultRecyclable;
            TweenManager.Add(this);
        }

        internal bool IsSequenced { get { return m_sequenceParent != null; } }
        internal float FullDuration { get { return m_loops < 0 ? float.PositiveInfinity : m_duration * m_loops; } }

        internal abstract bool Startup();
        internal abstract bool ApplyStep(int prevLoops, float prevPosition, bool prevComplete, UpdateMode mode, bool backwards);

        // Moves the tween to a position on its full timeline (loops included, delay excluded), firing callbacks as it goes.
        internal void Goto(double to, UpdateMode mode, bool backwards)
        {
            if (!m_active) return;
            if (to < 0) to = 0;
            int loops = m_loops < 0 ? -1 : Math.Max(1, m_loops);
            double full = loops < 0 ? double.PositiveInfinity : (double)m_duration * loops;
            if (to > full) to = full;
            if (!m_startupDone)
            {
                m_startupDone = true;
                m_creationLocked = true;
                if (!Startup()) { DoKill(); return; }
            }
            if (mode == UpdateMode.Update && !m_playedOnce)
            {
                m_playedOnce = true;
                if (!Fire(m_onStart)) return;
            }
            int prevLoops = m_completedLoops;
            float prevPosition = m_position;
            bool prevComplete = m_isComplete;
            if (m_duration <= 0f)
            {
                bool atStart = backwards && to <= 0;
                m_completedLoops = atStart ? 0 : Math.Max(loops, 1);
                m_position = 0f;
                m_isComplete = !atStart;
            }
            else if (to >= full)
            {
                m_completedLoops = loops;
                m_position = m_duration;
                m_isComplete = true;
            }
            else
            {
                double l = Math.Floor(to / m_duration);
                m_completedLoops = l > int.MaxValue - 2 ? int.MaxValue - 2 : (int)l;
                m_position = (float)(to - l * m_duration);
                if (m_position > m_duration) m_position = m_duration;
                m_isComplete = false;
            }
            m_fullPosition = to;
            if (!ApplyStep(prevLoops, prevPosition, prevComplete, mode, backwards) || !m_active) return;
            if (!Fire(onUpdate)) return;
            if (mode == UpdateMode.Update && !backwards && m_completedLoops > prevLoops)
            {
                // A frame that passes many loops fires onStepComplete at most four times here (a
                // tween of 0.1 seconds that jumps 10 loops in one frame fires it 4 times), where
                // DOTween fires it once for each loop passed.
                int steps = Math.Min(m_completedLoops - prevLoops, 4);
                for (int i = 0; i < steps; i++) if (!Fire(onStepComplete)) return;
            }
            if (m_isComplete && !prevComplete)
            {
                if (!IsSequenced) m_isPlaying = false;
                Fire(onComplete);
            }
        }

        // Maps a (loop, position) pair to the position on the single-loop timeline, reversing odd Yoyo loops.
        internal float TimelinePosition(int completedLoops, float position, bool complete, out int loopIndex)
        {
            int loops = m_loops < 0 ? 1 : Math.Max(1, m_loops);
            loopIndex = complete ? loops - 1 : completedLoops;
            float p = complete ? m_duration : position;
            if (m_loopType == LoopType.Yoyo && (loopIndex & 1) == 1) p = m_duration - p;
            return p;
        }

        internal bool Fire(TweenCallback callback)
        {
            if (callback == null) return m_active;
            try { callback(); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
            return m_active;
        }

        internal virtual void DoKill()
        {
            if (!m_active) return;
            m_active = false;
            m_isPlaying = false;
            Fire(onKill);
        }

        internal void DoKill(bool complete)
        {
            if (!m_active || IsSequenced) return;
            if (complete) DoComplete();
            DoKill();
        }

        internal bool DoComplete()
        {
            if (!m_active || IsSequenced || m_loops < 0 || m_isComplete) return false;
            m_delayComplete = true;
            Goto(FullDuration, UpdateMode.Goto, false);
            if (!m_active) return true;
            m_isPlaying = false;
            if (m_autoKill && m_isComplete) DoKill();
            return true;
        }

        internal void DoPlay()
        {
            if (!m_active || IsSequenced || m_isComplete || m_isPlaying) return;
            m_isPlaying = true;
            Fire(onPlay);
        }

        internal void DoPause()
        {
            if (!m_active || IsSequenced || !m_isPlaying) return;
            m_isPlaying = false;
            Fire(onPause);
        }

        internal void DoRewind(bool includeDelay)
        {
            if (!m_active || IsSequenced) return;
            m_isPlaying = false;
            // With includeDelay false the delay state is left as it was, where DOTween marks the
            // delay as already elapsed; DOTween also fires onPause when a tween that was playing
            // is moved back to the start, which this stub never does.
            if (includeDelay) { m_elapsedDelay = 0f; m_delayComplete = m_delay <= 0f; }
            if (m_startupDone && (m_fullPosition > 0 || m_completedLoops > 0 || m_isComplete))
            {
                Goto(0, UpdateMode.Goto, true);
                ResetTimeline();
                Fire(onRewind);
            }
            m_isComplete = false;
        }

        internal void DoRestart(bool includeDelay, float changeDelayTo)
        {
            if (!m_active || IsSequenced) return;
            // The new delay is taken by a Sequence too here, where DOTween applies changeDelayTo
            // only to a Tweener.
            if (changeDelayTo >= 0f) m_delay = changeDelayTo;
            DoRewind(includeDelay);
            // No onPlay fires here, where DOTween fires onPlay on restarting a paused tween that
            // has played once and has no delay.
            m_isPlaying = true;
        }

        internal void DoGoto(float to, bool andPlay)
        {
            if (!m_active || IsSequenced) return;
            m_delayComplete = true;
            bool backwards = to < m_fullPosition;
            Goto(to, UpdateMode.Goto, backwards);
            if (!m_active) return;
            // No onPause fires here, where DOTween fires onPause when a tween that was playing is
            // moved with andPlay false.
            m_isPlaying = andPlay && !m_isComplete;
            if (m_isComplete && m_autoKill) DoKill();
        }

        internal virtual void ResetTimeline() { }

        // One frame of a root tween: its delay first, then its timeline.
        internal void Advance(float dt)
        {
            if (!m_delayComplete)
            {
                m_elapsedDelay += dt;
                if (m_elapsedDelay < m_delay) return;
                dt = m_elapsedDelay - m_delay;
                m_elapsedDelay = m_delay;
                m_delayComplete = true;
            }
            Goto(m_fullPosition + dt, UpdateMode.Update, false);
            if (m_active && m_isComplete && m_autoKill) DoKill();
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() : base(DOTween.defaultEaseType) { }

        internal abstract bool ApplyValue(float easedValue, float timelinePosition);

        internal override bool ApplyStep(int prevLoops, float prevPosition, bool prevComplete, UpdateMode mode, bool backwards)
        {
            int loopIndex;
            float p = TimelinePosition(m_completedLoops, m_position, m_isComplete, out loopIndex);
            float eased;
            if (m_duration <= 0f) eased = m_isComplete ? 1f : 0f;
            else eased = EaseManager.Evaluate(m_easeType, p, m_duration, m_easeOvershootOrAmplitude, m_easePeriod);
            if (m_loopType == LoopType.Incremental) eased += loopIndex;
            try { return ApplyValue(eased, p); }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween's target or setter failed and the tween was killed (" + e.Message + ")");
                DoKill();
                return false;
            }
        }
    }

    public sealed class Sequence : Tween
    {
        internal sealed class Item
        {
            public Tween tween;
            public TweenCallback callback;
            public float position;
        }

        internal readonly List<Item> m_items = new List<Item>();
        internal float m_lastInsertTime;
        private float m_lastTimeline = -1f;
        private int m_lastLoop;

        internal Sequence() : base(Ease.Linear) { }

        internal override bool Startup() { return true; }

        internal void DoInsert(Tween t, float atPosition)
        {
            if (t == null || !t.m_active || t.IsSequenced || t == this || m_creationLocked) return;
            atPosition += t.m_delay;
            m_lastInsertTime = atPosition;
            t.m_sequenceParent = this;
            t.m_creationLocked = true;
            if (t.m_loops < 0) t.m_loops = 1;
            t.m_autoKill = false;
            t.m_delay = t.m_elapsedDelay = 0f;
            t.m_delayComplete = true;
            t.m_sequencedPosition = atPosition;
            t.m_sequencedEndPosition = atPosition + t.m_duration * Math.Max(1, t.m_loops);
            if (t.m_sequencedEndPosition > m_duration) m_duration = t.m_sequencedEndPosition;
            m_items.Add(new Item { tween = t, position = atPosition });
        }

        internal void DoInsertCallback(TweenCallback callback, float atPosition)
        {
            if (callback == null || m_creationLocked) return;
            m_lastInsertTime = atPosition;
            if (atPosition > m_duration) m_duration = atPosition;
            m_items.Add(new Item { callback = callback, position = atPosition });
        }

        internal void DoPrependInterval(float interval)
        {
            if (m_creationLocked) return;
            foreach (Item it in m_items)
            {
                it.position += interval;
                if (it.tween != null) { it.tween.m_sequencedPosition += interval; it.tween.m_sequencedEndPosition += interval; }
            }
            m_lastInsertTime = 0f;
            m_duration += interval;
        }

        internal override void DoKill()
        {
            if (!m_active) return;
            base.DoKill();
            foreach (Item it in m_items) if (it.tween != null) it.tween.DoKill();
        }

        internal override void ResetTimeline() { m_lastTimeline = -1f; m_lastLoop = 0; }

        private float Eased(float p)
        {
            if (m_easeType == Ease.Linear || m_duration <= 0f) return p;
            return EaseManager.Evaluate(m_easeType, p, m_duration, m_easeOvershootOrAmplitude, m_easePeriod) * m_duration;
        }

        private bool IsForwardLoop(int loopIndex) { return !(m_loopType == LoopType.Yoyo && (loopIndex & 1) == 1); }

        internal override bool ApplyStep(int prevLoops, float prevPosition, bool prevComplete, UpdateMode mode, bool backwards)
        {
            int newLoop;
            float newTimeline = Eased(TimelinePosition(m_completedLoops, m_position, m_isComplete, out newLoop));
            float cur = m_lastTimeline;
            int curLoop = m_lastLoop;
            if (newLoop > curLoop + 2)
            {
                if (!Run(cur, IsForwardLoop(curLoop) ? m_duration : 0f, mode)) return false;
                curLoop = newLoop - 1;
                cur = IsForwardLoop(curLoop) ? -1f : m_duration;
            }
            while (curLoop < newLoop)
            {
                float loopEnd = IsForwardLoop(curLoop) ? m_duration : 0f;
                if (!Run(cur, loopEnd, mode)) return false;
                curLoop++;
                if (m_loopType == LoopType.Yoyo) cur = loopEnd;
                else
                {
                    if (!Run(m_duration, 0f, UpdateMode.Goto)) return false;
                    cur = -1f;
                }
            }
            if (!Run(cur, newTimeline, mode)) return false;
            m_lastTimeline = newTimeline;
            m_lastLoop = newLoop;
            return true;
        }

        // Drives the nested tweens and callbacks from one point of the sequence's timeline to another (from < 0: not begun).
        private bool Run(float from, float to, UpdateMode mode)
        {
            if (to >= from)
            {
                for (int i = 0; i < m_items.Count; i++)
                {
                    Item it = m_items[i];
                    if (it.callback != null)
                    {
                        if (mode == UpdateMode.Update && it.position > from && it.position <= to && !Fire(it.callback)) return false;
                        continue;
                    }
                    Tween t = it.tween;
                    float s = t.m_sequencedPosition, e = t.m_sequencedEndPosition;
                    if (to < s || from > e) continue;
                    if (from >= 0f && from >= e && t.m_isComplete) continue;
                    t.Goto(Math.Min(Math.Max(to - s, 0f), e - s), mode, false);
                    if (!m_active) return false;
                }
            }
            else
            {
                for (int i = m_items.Count - 1; i >= 0; i--)
                {
                    Item it = m_items[i];
                    if (it.callback != null)
                    {
                        if (mode == UpdateMode.Update && it.position < from && it.position >= to && !Fire(it.callback)) return false;
                        continue;
                    }
                    Tween t = it.tween;
                    float s = t.m_sequencedPosition, e = t.m_sequencedEndPosition;
                    if (!t.m_startupDone || from < s || to > e) continue;
                    t.Goto(Math.Min(Math.Max(to - s, 0f), e - s), mode, true);
                    if (!m_active) return false;
                }
            }
            return true;
        }
    }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public T2 startValue, endValue, changeValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        internal DG.Tweening.Plugins.Core.TweenPlugin<T1, T2, TPlugOptions> m_plugin;

        internal TweenerCore() { }

        internal override bool Startup()
        {
            try
            {
                startValue = m_plugin.ToStart(this, getter());
                changeValue = m_plugin.Change(this, startValue, endValue);
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween's target or getter failed and the tween was killed (" + e.Message + ")");
                return false;
            }
        }

        internal override bool ApplyValue(float easedValue, float timelinePosition)
        {
            setter(m_plugin.Evaluate(this, easedValue, timelinePosition));
            return true;
        }
    }
}
