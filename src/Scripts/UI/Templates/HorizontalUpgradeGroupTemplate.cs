/*
 * Plays the activation animation of a horizontal upgrade card group, either immediately or after a
 * delay, by setting the Animator's activate trigger. Init is idempotent, so InitWithAnimation can
 * run safely before or after Awake.
 */
using System.Collections;
using UnityEngine;

namespace UI.Templates
{
    public class HorizontalUpgradeGroupTemplate : MonoBehaviour
    {
        private bool m_isInitialized;

        private Animator m_animator;
        private Coroutine m_delayCoroutine;


        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            // Guards against a second GetComponent when InitWithAnimation runs on a group that has
            // already awakened.
            if (m_isInitialized)
            {
                return;
            }
            m_isInitialized = true;

            m_animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Запускает анимцию показа след. карточек
        /// </summary>
        public void InitWithAnimation(float animationDelay, bool toClosed = false)
        {
            Init();

            // Stops any pending delayed trigger, so only the latest request fires.
            if (m_delayCoroutine != null)
                StopCoroutine(m_delayCoroutine);
            
            // A delay of zero or less fires the trigger at once, without a coroutine.
            if (animationDelay > 0f)
                m_delayCoroutine =StartCoroutine(PlayAnimationIn(animationDelay));
            else
                m_animator.SetTrigger(HashIDs.activateTrigger);
        }
            
        private IEnumerator PlayAnimationIn(float delay)
        {
            yield return new WaitForSeconds(delay);

            m_animator.SetTrigger(HashIDs.activateTrigger);
        }
    }
}
