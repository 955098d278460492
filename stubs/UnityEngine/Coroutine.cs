// Stand-in for Unity's coroutines and yield instructions, stepped by the engine stand-in's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// These two get no special case in Coroutine.Ready, so a coroutine that yields either resumes
    /// in the next frame's coroutine pass, as with yield null. Unity resumes WaitForEndOfFrame
    /// after the same frame is rendered, and WaitForFixedUpdate after the next physics step.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_waitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_waitUntil < 0f) m_waitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_waitUntil) return true;
                m_waitUntil = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return !m_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return m_predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool m_isDone;
        private Action<AsyncOperation> m_completed;
        public bool isDone { get { return m_isDone; } }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (m_isDone) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }
        internal void Finish()
        {
            progress = 1f;
            m_isDone = true;
            m_completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private object m_wait;
        private bool m_immediate = true;
        private float m_until;
        private int m_lastStepFrame = -1;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_root = routine;
            m_stack.Push(routine);
        }

        internal void Stop()
        {
            m_done = true;
            m_owner.m_coroutines.Remove(this);
        }

        private bool Ready()
        {
            if (m_immediate) return true;
            if (Time.frameCount <= m_lastStepFrame) return false;
            switch (m_wait)
            {
                case WaitForSeconds _: return Time.time >= m_until;
                case Coroutine c: return c.m_done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                default: return true;
            }
        }

        internal void Step()
        {
            while (!m_done && Ready())
            {
                IEnumerator top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                m_lastStepFrame = Time.frameCount;
                m_immediate = false;
                m_wait = null;
                if (!moved)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { Stop(); return; }
                    m_immediate = true;
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction custom) { m_wait = custom; _ = custom.keepWaiting; }
                else if (y is IEnumerator nested) { m_stack.Push(nested); m_immediate = true; }
                else
                {
                    m_wait = y;
                    if (y is WaitForSeconds w) m_until = Time.time + w.m_Seconds;
                }
            }
        }
    }
}
