/*
 * Lights a pair of police blinkers while any subscribed cop car is near the player along the
 * track. Callers add and remove cop cars with Subscribe and Unsubscribe. Update, gated by
 * m_rareUpdate, finds the smallest track distance to those cars and switches the blinkers when it
 * crosses the radius from the global cop parameters. Activation runs endless red-blue colour
 * swaps, and deactivation fades both images out.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils.Timers;

namespace UI.Animation.TweenedComponents
{
    /// <summary>
    /// Красные и синие мигалки полиции
    /// </summary>
    public class CopBlinkersAnimator : MonoBehaviour
    {
        public Color redColor;
        public Color blueColor;

        public Image leftBlinker;
        public Image rightBlinker;

        public CopBlinkersAnimator()
        {
        }

        private bool m_active;

        private void Awake()
        {
            // Both images start clear and m_active starts false, so the first in-range check
            // starts the animation.
            m_active = false;

            leftBlinker.color = Color.clear;
            rightBlinker.color = Color.clear;
        }

        private void OnDestroy()
        {
            UnsubscribeAll();
        }

        #region Cop proximity logic

        private readonly RareUpdate m_rareUpdate = new RareUpdate(0.5f);
        /// <summary>
        /// The HashSet ignores duplicate subscriptions.
        /// </summary>
        private readonly HashSet<CopCar> m_cops = new HashSet<CopCar>();

        /// <summary>
        /// Update control
        /// </summary>
        private void Update()
        {
            if (m_rareUpdate.IsReady(Time.deltaTime))
            {
                PlayerCar player = RaceGameCtx.SafeGetPlayerCar();
                // Without a player car the blinkers keep their current state.
                if (player != null)
                {
                    // With no subscribed cops the minimum stays float.MaxValue, so the blinkers
                    // switch off.
                    float minDistanceToCop = float.MaxValue;
                    foreach (CopCar cop in m_cops)
                    {
                        PositionOnTrack playerPos = player.baseCar.positionOnTrack;
                        PositionOnTrack copPos = cop.baseCar.positionOnTrack;

                        // Distance is measured along the track, not in world space. A player at
                        // 500 with cops at 420 and 560 gives 80 and 60, so the minimum is 60, and
                        // a radius of 100 turns the blinkers on.
                        float distance = Mathf.Abs(playerPos.distanceFromStart - copPos.distanceFromStart);

                        if (distance < minDistanceToCop)
                        {
                            minDistanceToCop = distance;
                        }
                    }

                    float enabledRadius = DB.Globals.GlobalParams.instance.copsParams.copBlinkersRadius;
                    SetActive(enabledRadius > minDistanceToCop);
                }
            }
        }

        public void Subscribe(CopCar cop)
        {
            if (cop != null)
            {
                m_cops.Add(cop);
                m_rareUpdate.Reset(-1f);
            }
        }

        public void Unsubscribe(CopCar cop)
        {
            m_cops.Remove(cop);
            m_rareUpdate.Reset(-1f);
        }

        public void UnsubscribeAll()
        {
            m_cops.Clear();
            m_rareUpdate.Reset(-1f);
        }

        /// <summary>
        /// Animate edges blinking
        /// </summary>
        private void SetActive(bool isActive)
        {
            // Only a change of state acts, so the looping tweens are not restarted on every check;
            // DOKill stops the running loop or fade before the other one starts.
            if (m_active != isActive)
            {
                m_active = isActive;
                leftBlinker.DOKill();
                rightBlinker.DOKill();

                if (isActive)
                {
                    Activate();
                }
                else
                {
                    Deactivate();
                }
            }
        }

        private void Activate()
        {
            leftBlinker.color = redColor;
            // Left and right start on opposite colours and swap over 1 s, back and forth forever.
            leftBlinker.DOColor(blueColor, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutCubic);

            rightBlinker.color = blueColor;
            rightBlinker.DOColor(redColor, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutCubic);
        }

        private void Deactivate()
        {
            leftBlinker.DOColor(Color.clear, 1f).SetEase(Ease.OutCubic);
            rightBlinker.DOColor(Color.clear, 1f).SetEase(Ease.OutCubic);
        }

        [ContextMenu("Activate")]
        public void EditorActivate()
        {
            // While a player exists, the next check can switch the blinkers off again if no cop is
            // in range.
            SetActive(true);
        }

        #endregion
    }
}
