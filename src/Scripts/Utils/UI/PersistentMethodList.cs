/*
 * Copies the inspector-assigned listeners of a Button click event into target and method-name
 * pairs that can be invoked later by reflection. Each entry resolves a public parameterless method
 * by name on the target's runtime type at call time and does nothing if the target, name or method
 * is missing. A target passed in replaces the stored target of every entry.
 */
using UnityEngine.UI;
using System.Collections.Generic;
using System.Reflection;

namespace Utils.UI
{
    public class PersistentMethod
    {
        private object m_target;
        private string m_methodName;

        public PersistentMethod(Button.ButtonClickedEvent clickEvent, int index, object target = null)
        {
            m_target = target ?? clickEvent.GetPersistentTarget(index);
            m_methodName = clickEvent.GetPersistentMethodName(index);
        }
        
        public void Invoke()
        {
            if (m_target == null || string.IsNullOrEmpty(m_methodName))
            {
                return;
            }

            var type = m_target.GetType();
            // EmptyTypes limits the lookup to parameterless overloads, so listeners that take an
            // argument are never called.
            var method = type.GetMethod(m_methodName, System.Type.EmptyTypes);
            if (method != null)
            {
                method.Invoke(m_target, new object[]{});
            }
        }
    }

    public class PersistentMethodList
    {
        private List<PersistentMethod> m_list;
        private Button.ButtonClickedEvent m_originalEvent;

        public PersistentMethodList()
        {
            m_list = new List<PersistentMethod>();
        }

        public PersistentMethodList(Button.ButtonClickedEvent clickEvent, object target = null)
        {
            m_list = new List<PersistentMethod>();
            m_originalEvent = clickEvent;
            for (int i = 0; i < clickEvent.GetPersistentEventCount(); i++)
            {
                m_list.Add(new PersistentMethod(clickEvent, i, target));
            }
        }

        /// <summary>
        /// Hands back the event given to the constructor; this is null when the parameterless
        /// constructor was used.
        /// </summary>
        public Button.ButtonClickedEvent RestoreButtonClickEvent()
        {
            return m_originalEvent;
        }

        public void Clear()
        {
            m_list.Clear();
        }

        /// <summary>
        /// Clearing by default makes one captured set of listeners run only once.
        /// </summary>
        public void InvokeAll(bool clear = true)
        {
            for (int i = 0; i < m_list.Count; i++)
            {
                m_list[i].Invoke();
            }
            if (clear)
            {
                Clear();
            }
        }
    }
}
