// Stand-in for Unity's UnityEngine.Events.UnityEvent family: runtime listeners plus persistent (scene-wired) calls, all really invoked.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }
    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        internal class PersistentCall
        {
            public Object target;
            public string methodName;
            public PersistentListenerMode mode;
            public object argument;
            public UnityEventCallState callState = UnityEventCallState.RuntimeOnly;
        }

        private List<PersistentCall> m_PersistentCallList = new List<PersistentCall>();
        private List<Delegate> m_CallList = new List<Delegate>();
        private object m_Owner;

        protected UnityEventBase() { m_Owner = this; }

        // A copy made by MemberwiseClone (Instantiate) keeps the persistent calls but gets its own lists and no runtime listeners, as in Unity.
        private void Own()
        {
            if (ReferenceEquals(m_Owner, this)) return;
            m_Owner = this;
            m_PersistentCallList = new List<PersistentCall>(m_PersistentCallList);
            m_CallList = new List<Delegate>();
        }
        internal List<PersistentCall> m_PersistentCalls { get { Own(); return m_PersistentCallList; } }
        internal List<Delegate> m_Calls { get { Own(); return m_CallList; } }

        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
        public Object GetPersistentTarget(int index) { return index >= 0 && index < m_PersistentCalls.Count ? m_PersistentCalls[index].target : null; }
        public string GetPersistentMethodName(int index) { return index >= 0 && index < m_PersistentCalls.Count ? m_PersistentCalls[index].methodName : null; }
        public void SetPersistentListenerState(int index, UnityEventCallState state) { if (index >= 0 && index < m_PersistentCalls.Count) m_PersistentCalls[index].callState = state; }
        public void RemoveAllListeners() { m_Calls.Clear(); }

        // Used by the host when wiring scene data: a call to target.methodName with an optional fixed argument.
        internal void AddPersistentListener(Object target, string methodName, PersistentListenerMode mode = PersistentListenerMode.EventDefined, object argument = null)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, mode = mode, argument = argument });
        }

        // Instantiate's copy keeps the persistent calls (their targets are then pointed at the clone's objects), no runtime listeners.
        internal void CopyPersistentCalls(UnityEventBase from)
        {
            foreach (PersistentCall pc in from.m_PersistentCalls) m_PersistentCalls.Add(new PersistentCall { target = pc.target, methodName = pc.methodName, mode = pc.mode, argument = pc.argument, callState = pc.callState });
        }

        protected void AddCall(Delegate d) { if (d != null) m_Calls.Add(d); }
        protected void RemoveCall(Delegate d)
        {
            if (d != null) m_Calls.RemoveAll(c => c.Equals(d));
        }

        protected void InvokeAll(object[] args)
        {
            foreach (PersistentCall pc in m_PersistentCalls.ToArray()) InvokePersistent(pc, args);
            foreach (Delegate d in m_Calls.ToArray()) InvokeDelegate(d, args);
        }

        protected abstract void InvokeDelegate(Delegate d, object[] args);

        private static void InvokePersistent(PersistentCall pc, object[] args)
        {
            if (pc.callState == UnityEventCallState.Off || pc.target == null || string.IsNullOrEmpty(pc.methodName)) return;
            Type t = pc.target.GetType();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            object[] callArgs;
            MethodInfo m;
            if (pc.mode == PersistentListenerMode.Void) callArgs = new object[0];
            else if (pc.mode == PersistentListenerMode.EventDefined) callArgs = args;
            else callArgs = new[] { pc.argument };
            m = FindMethod(t, pc.methodName, callArgs, flags);
            // An event-defined call whose method does not take the event's arguments falls back to
            // a parameterless method of the same name; Unity does not bind a dynamic call that
            // way.
            if (m == null && pc.mode == PersistentListenerMode.EventDefined && args.Length > 0) { callArgs = new object[0]; m = FindMethod(t, pc.methodName, callArgs, flags); }
            // Reflection wraps any exception the method throws in a TargetInvocationException, so
            // callers see that type, not the original exception that Unity's delegate call lets
            // through.
            if (m != null) { m.Invoke(m.IsStatic ? null : pc.target, callArgs); return; }
            // Unity binds persistent calls to methods only. Here, when no method matches, the
            // name, or the name without a set_ prefix, is tried as a writable property, and it is
            // set only when there is exactly one argument.
            PropertyInfo p = t.GetProperty(pc.methodName, flags);
            if (p == null && pc.methodName.StartsWith("set_")) p = t.GetProperty(pc.methodName.Substring(4), flags);
            if (p != null && p.CanWrite && callArgs.Length == 1) p.SetValue(pc.target, callArgs[0]);
        }

        private static MethodInfo FindMethod(Type t, string name, object[] args, BindingFlags flags)
        {
            for (Type cur = t; cur != null; cur = cur.BaseType)
                foreach (MethodInfo m in cur.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length) continue;
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++)
                        ok = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                    if (ok) return m;
                }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokeAll(new object[0]); }
        protected override void InvokeDelegate(Delegate d, object[] args) { ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }); }
        protected override void InvokeDelegate(Delegate d, object[] args) { ((UnityAction<T0>)d)((T0)args[0]); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokeAll(new object[] { arg0, arg1 }); }
        protected override void InvokeDelegate(Delegate d, object[] args) { ((UnityAction<T0, T1>)d)((T0)args[0], (T1)args[1]); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokeAll(new object[] { arg0, arg1, arg2 }); }
        protected override void InvokeDelegate(Delegate d, object[] args) { ((UnityAction<T0, T1, T2>)d)((T0)args[0], (T1)args[1], (T2)args[2]); }
    }
}
