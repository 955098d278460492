/*
 * Sequences the race-chain animation after a stage is won. The constructor works out which stage
 * is unlocked next. As items are offered, AddAnimations builds a complete animator for the won
 * stage's item and an unlock animator for the next stage's item. StartAnimations plays them in
 * that order. The state moves through Init, CompleteStage, UnlockStage and Done, driven by each
 * animator's completion event, with a realtime wait between the two steps for the list to scroll.
 * Cancel jumps to Done, disables the controller and snaps both animators to their end state.
 */
using DB;
using DI;
using DG.Tweening;
using UI;
using UI.Templates.Animations;
using Utils.Timers;
using UnityEngine;
using Meta = DB.Meta;

namespace UI.Templates.Animations
{
    public class RaceChainAnimationController
    {
        private enum State
        {
            Init,
            CompleteStage,
            UnlockStage,
            Done
        }
        
        private State m_state = State.Init;
        private int m_completedStageId;
        /// <summary>
        /// Stays -1 when there is no stage to unlock, so no item matches it in AddAnimations.
        /// </summary>
        private int m_nextStageId = -1;
        private int m_newStageScrollIndex = -1;

        private IRaceChainScroller m_scroller;

        private Coroutine m_coroutine;

        private RaceChanItemAnimator m_currItemAnimator;
        private RaceChanItemAnimator m_nextItemAnimator;

        private bool m_disabled;

        public RaceChainAnimationController(
            int completedStageId,
            IRaceChainScroller scroller)
        {
            m_completedStageId = completedStageId;
            m_scroller = scroller;
            
            // A negative completed stage id leaves the controller disabled, so no stage lookup is
            // made.
            if (enabled)
            {
                var baseModel = DependencyInjector.Resolve<BaseModel>();

                var completedStageMeta = baseModel.GetById<Meta.StageMetaMivatro>(completedStageId);
                var nextStageMeta = baseModel.GetById<Meta.StageMetaMivatro>(completedStageId + 1);
                // Stage id plus one is the next stage of the same chain only if its order is
                // higher. Otherwise the won stage was last in its chain, the target becomes order
                // 1 of the next chain, and it is kept only if that stage exists.
                if (nextStageMeta != null &&
                    nextStageMeta.order > completedStageMeta.order)
                {
                    // we continue in the same race chain.
                    m_nextStageId = nextStageMeta.id;
                }
                else if (completedStageMeta != null)
                {
                    // we reached the end of the race chain and should unlock 
                    // the first stage of the next race chain
                    int nextStageId = Meta.StageMetaMivatro.OrderAndRaceChainIdToStageId(1, completedStageMeta.raceChainId + 1);
                    if (baseModel.GetById<Meta.StageMetaMivatro>(nextStageId) != null)
                    {
                        m_nextStageId = nextStageId;
                    }
                }
            }
        }
        
        public bool enabled
        {
            // Cancel sets the completed stage id to -1, so a cancelled controller also reports
            // itself as disabled.
            get { return !m_disabled && m_completedStageId >= 0; }
        }

        public void Disable()
        {
            m_disabled = true;
        }

        public bool IsAnimating()
        {
            return enabled && m_state != State.Done;
        }

        /// <summary>
        /// Call this for each item in the list. Only the items whose stage ids match the won stage
        /// and the next stage get an animator, and Prepare puts each one in its pre-animation look
        /// at once.
        /// </summary>
        public void AddAnimations(RaceChainTemplate item, RaceChainAnimationSounds sounds)
        {
            if (!enabled) return;

            if (item.linkedStageMeta.id == m_completedStageId)
            {
                m_currItemAnimator = new RaceChainItemCompleteAnimator(item, sounds);
                m_currItemAnimator.Prepare();
            }
            else if (item.linkedStageMeta.id == m_nextStageId)
            {
                m_nextItemAnimator = new RaceChainItemUnlockAnimator(item, sounds);
                m_nextItemAnimator.Prepare();
            }
        }

        public void StartAnimations(int newStageScrollIndex)
        {
            if (!enabled) return;

            // Once the state is Done, later calls do nothing, so the sequence plays at most once.
            if (m_state != State.Done)
            {
                m_newStageScrollIndex = newStageScrollIndex;

                // Instantly brings the list near the new stage, to two rows before its index,
                // before anything animates.
                m_scroller.ScrollTo(newStageScrollIndex - 2, 0, true);
                
                if (m_currItemAnimator != null)
                {
                    m_state = State.CompleteStage;
                    m_currItemAnimator.AnimationCompletedEvent += OnAnimationCompleted;
                    m_currItemAnimator.Animate();
                }
                else if (m_nextItemAnimator != null)
                {
                    m_state = State.UnlockStage;
                    AnimateUnlock();
                }
                else // we have no animators for current and locked stages
                {
                    // With neither item offered there is nothing to play, so the controller
                    // finishes and disables itself.
                    Cancel();
                }
            } 
        }

        private void AnimateUnlock()
        {
            if (m_nextItemAnimator != null)
            {
                m_nextItemAnimator.AnimationCompletedEvent += OnAnimationCompleted;
                m_nextItemAnimator.Animate();
            }
            else
            {
                Cancel();
            }
        }
        
        private void OnAnimationCompleted()
        {
            switch (m_state)
            {
                case State.CompleteStage:
                {
                    m_currItemAnimator.AnimationCompletedEvent -= OnAnimationCompleted;
                    if (m_nextItemAnimator != null)
                    {
                        m_state = State.UnlockStage;

                        // The wait is the scroll duration plus 0.1 s of realtime. A 0.3 s scroll
                        // gives 0.4 s before the unlock starts; when ScrollTo reports that no
                        // scroll happened, only the 0.1 s remains.
                        const float extraDelayAfterScroll = 0.1f;
                        float scrollDuration = m_scroller.defaultScrollDuration;
                        
                        if (!m_scroller.ScrollTo(m_newStageScrollIndex - 1, scrollDuration, false))
                            scrollDuration = 0; // no scroll happened. no wait needed
                        
                        // Kept so Cancel can stop this delay before it starts the unlock.
                        m_coroutine = TimeController.RunCoroutine(CoroutineUtilities.CallAfterSecondsRealtime(scrollDuration + extraDelayAfterScroll, AnimateUnlock));
                    }
                    else
                    {
                        m_state = State.Done;
                    }
                }
                    break;
                case State.UnlockStage:
                {
                    m_state = State.Done;
                    if (m_nextItemAnimator != null)
                    {
                        m_nextItemAnimator.AnimationCompletedEvent -= OnAnimationCompleted;
                    }
                    else
                    {
                        Cancel();
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Can be called at any stage. It stops the pending delay, unsubscribes from both animators
        /// and cancels them, which puts their items straight into the finished look.
        /// </summary>
        public void Cancel()
        {
            m_state = State.Done;
            m_completedStageId = -1;
            if (m_coroutine != null)
            {
                TimeController.EndCoroutine(m_coroutine);
                m_coroutine = null;
            }
            if (m_currItemAnimator != null)
            {
                m_currItemAnimator.AnimationCompletedEvent -= OnAnimationCompleted;
                m_currItemAnimator.Cancel();
            }
            if (m_nextItemAnimator != null)
            {
                m_nextItemAnimator.AnimationCompletedEvent -= OnAnimationCompleted;
                m_nextItemAnimator.Cancel();
            }
        }
    }
}
