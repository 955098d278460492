/*
 * Base for per-item race-chain animations. Animate runs the subclass's DoAnimate as a coroutine on
 * the item, and Cancel stops it, refreshes the item and drops the reference to it.
 */
using System;
using System.Collections;
using DG.Tweening;
using UI;
using UnityEngine;

namespace UI.Templates.Animations
{
    public abstract class RaceChanItemAnimator
    {
        /// <summary>
        /// Wait before each subclass's first step: 0.3 s of realtime.
        /// </summary>
        protected const float ANIMATION_DELAY = 0.3f;
        
        private Coroutine m_coroutine;
        
        protected RaceChainTemplate m_item; 
        protected RaceChainAnimationSounds m_sounds;

        public RaceChanItemAnimator(RaceChainTemplate item, RaceChainAnimationSounds sounds)
        {
            m_item = item;
            m_sounds = sounds;
        }

        public abstract event Action AnimationCompletedEvent;

        protected abstract IEnumerator DoAnimate();

        protected static void PlaySound(AudioClip sfx)
        {
            SoundFxManager.PlayUI(sfx);
        }

        protected void CancelCurrentCoroutine()
        {
            if (m_item != null && m_coroutine != null)
            {
                // The coroutine was started on the item, so it has to be stopped through that same
                // item.
                m_item.StopCoroutine(m_coroutine);
                m_coroutine = null;
            }
        }

        public virtual void Cancel()
        {
            CancelCurrentCoroutine();
            if (m_item != null)
            {
                m_item.RefreshAll();
                // After Cancel the animator holds no item, so a second Cancel skips the item work.
                m_item = null;
            }
        }

        public virtual void Prepare()
        {
            
        }
        
        public void Animate()
        {
            CancelCurrentCoroutine();
            // Because it runs on the item, the coroutine stops if the item's game object is
            // deactivated.
            m_coroutine = m_item.StartCoroutine(DoAnimate());
        }
    }
}
