/*
 * Base class for shop cards whose store item has a cooldown timeout. While the timer runs, the
 * card shows the countdown label and disabledObject, and OnBuy does nothing. At zero it shows
 * avaliableObject and the free label. A coroutine refreshes this every timerUpdatePeriod real-time
 * seconds while time remains and the card is active, and subclasses react through
 * OnUpdateTimerState.
 */
namespace UI.SmallComponents
{
	using UnityEngine;
	using UnityEngine.UI;

	using TMPro;

	using System.Collections;

    [RequireComponent(typeof(CanvasGroup))]
    public class ShopItemTimedCardBase : ShopItemCard
    {
        [Header("Timer params")]
		public TextMeshProUGUI timerLabel;

        [Header("Timer UI")]
        public GameObject avaliableObject;
		public GameObject disabledObject;

        public float timerUpdatePeriod = 1f;

        private Coroutine m_timerCoroutine;

        /// <summary>
        /// InitTimerStuff reads the store item, so the item must be set before Link is called.
        /// UpdateTimerState runs after base.Link has finished.
        /// </summary>
        public override void Link(ContextOwner owner)
		{
            InitTimerStuff();
			base.Link(owner);
            UpdateTimerState();
		}

        public void InitTimerStuff()
        {
			// Items with no timeout hide the overlay and countdown for good, since
			// UpdateTimerState ignores such items.
			if (!m_storeItem.HasTimeout())
			{
				UIUtils.SetActive(disabledObject, false);
				UIUtils.SetActive(timerLabel, false);
			}
        }

        private void OnEnable()
        {
            UpdateTimerState();
        }

        private void OnDisable()
        {
            // Clearing the handle here lets OnEnable start a fresh coroutine when the card is
            // shown again.
            UpdateTimerCoroutineStatus(false);
        }

        public override void OnBuy()
        {
            int timer = GetTimerRemaining();
            // Buying is refused while the item's cooldown still has time left.
            if (m_storeItem.HasTimeout() && timer > 0)
            {
                return;
            }

            base.OnBuy();
        }

        protected void UpdateTimerState()
        {
            // isActiveAndEnabled is needed because StartCoroutine fails on an inactive object.
            if (m_storeItem == null ||
                !m_storeItem.HasTimeout() ||
                !isActiveAndEnabled)
            {
                return;
            }

            if (m_storeItem != null)
            {
                var current = GetTimerRemaining() <= 0;
                UIUtils.SetActive(avaliableObject, current);
				UIUtils.SetActive(disabledObject, !current);
                OnUpdateTimerState(current);

                UpdateTimer();
            }
        }

        protected virtual void OnUpdateTimerState(bool isAvaliableFromTimeout)
        {
        }

        private void UpdateTimer()
        {
            int timer = GetTimerRemaining();
            bool needTimer = timer > 0;
            UpdateTimerCoroutineStatus(needTimer);

            if (needTimer)
            {
                UIUtils.SetText(timerLabel, UIUtils.TimeToString(timer));
            }
        }

        private void UpdateTimerCoroutineStatus(bool needTimer)
        {
            UIUtils.SetActive(timerLabel, needTimer);
            UIUtils.SetActive(freeLabel, !needTimer);
            // Nothing changes when a coroutine already runs and is needed, or when none runs and
            // none is needed.
            if ((m_timerCoroutine != null) == needTimer)
            {
                return;
            }

            if (needTimer)
            {
                m_timerCoroutine = StartCoroutine(TimerUpdateCoroutine());
            }
            else
            {
                StopCoroutine(m_timerCoroutine);
                m_timerCoroutine = null;
            }
        }

        /// <summary>
        /// Loops until stopped, waiting in real time so a paused timeScale does not freeze the
        /// countdown. Once the timer reaches zero, UpdateTimer stops this coroutine.
        /// </summary>
        private IEnumerator TimerUpdateCoroutine()
        {
            while (true)
            {
                yield return new WaitForSecondsRealtime(timerUpdatePeriod);
                UpdateTimerState();
            }
        }

        protected int GetTimerRemaining()
		{
			return m_storeItem.GetTimeoutLeft();
		}
    }
}
