/*
 * Detects a short tap outside the UI and must be polled once per frame. While a touch lasts, it
 * adds frame time unless the pointer is over UI, which resets the count. On release it reports a
 * click only if the hold lasted more than 0 and at most 0.15 seconds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.SmallComponents
{
    public class ScreenshotClickChecker
    {
        private float m_clicktime;
        private bool m_touch;

        public bool IsClickHappenedThisFrame()
        {
            bool value = false;

            m_touch = Input.touchCount > 0;

            if (m_touch)
            {
                if (EventSystem.current.IsPointerOverGameObject())
                {
                    m_clicktime = 0f;
                }
                else
                {
                    m_clicktime += Time.deltaTime;
                }
            }
            else
            {
                if (m_clicktime > 0f && m_clicktime <= 0.15f && !EventSystem.current.IsPointerOverGameObject())
                {
                    value = true;
                }
                m_clicktime = 0f;
            }

            return value;
        }
    }
}
