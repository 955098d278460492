/*
 * Reuses clones of a template component: Get takes the pooled clone that GetFirstInactiveOrNull
 * returns, or instantiates and records a new one, then activates it; the release methods only
 * deactivate clones so later Get calls can take them again. The template itself is deactivated and
 * detached at construction, so it is never shown as a live item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils.UI
{
    public class TemplatePool<T> where T : Component
    {
        private T m_template;
        private List<T> m_templatesPool;
        
        public TemplatePool(T template)
        {
            m_template = template;
            m_template.gameObject.SetActive(false);
            m_template.transform.SetParent(null, false);

            m_templatesPool = new List<T>();
        }

        /// <summary>
        /// Each Get activates its clone, so successive calls do not pick the same one; Reserve(5)
        /// on an empty pool creates five clones, then all are deactivated and unparented.
        /// </summary>
        public void Reserve(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Get();
            }
            DisableAllAndMarkAsReusable();
        }

        public void DisableAllAndMarkAsReusable()
        {
            m_templatesPool.SetAllObjectsActive(false);
            m_templatesPool.SetAllParentsTo(null);
        }
        
        public void Release(T template)
        {
            // Components that did not come from this pool are ignored.
            var index = m_templatesPool.IndexOf(template);
            if (index != -1)
            {
                template.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Unlike DisableAllAndMarkAsReusable this keeps parents and skips entries whose objects
        /// were destroyed.
        /// </summary>
        public void ReleaseAll()
        {
            foreach (var item in m_templatesPool)
            {
                if (item != null)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        public T Get()
        {
            var newComponent = m_templatesPool.GetFirstInactiveOrNull();
            if (newComponent == null)
            {
                newComponent = GameObject.Instantiate(m_template) as T;
                m_templatesPool.Add(newComponent);
            }
            newComponent.gameObject.SetActive(true);
            return newComponent;
        }

        public T Find(Predicate<T> match)
        {
            return m_templatesPool.Find(match);
        }
    }
}
