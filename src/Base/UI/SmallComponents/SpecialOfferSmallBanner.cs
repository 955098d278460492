/*
 * Cycles a small banner through the special offers that have a running timer, showing each offer's
 * icon and time left. OnEnable picks the first banner, starts a coroutine that ticks every
 * updateTime real seconds, and listens for offer refreshes. Each tick updates the timer text and
 * moves on once the timer reaches zero or oneBannerTimeSecs have passed. An m_currentOfferId of -1
 * means there is nothing to show and hides the banner. OnDisable stops the coroutine and clears
 * the current offer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DB.Meta;
using UI.SmallComponents;
using System.Collections;
using System.Collections.Generic;

public class SpecialOfferSmallBanner : MonoBehaviour
{
	[Header("UI")]
	public GameObject bannerUIRoot;
	public ShopItemSpriteArray iconSprite;
	public TextMeshProUGUI timer;

	[Header("FX")]
	public Animation changeAnimation;

	[Tooltip("Time for showing one banner, if presented several")]
	public int oneBannerTimeSecs = 5;
	public float updateTime = 0.3f;

	//--

	private Coroutine m_bannerUpdateCoroutine = null;
	private int        m_currentOfferId       = -1;
	
	SpecialOfferMeta    m_specialOfferMeta;
	StoreItemMetaMivatro   m_storeItemOffer;
	
	float m_nextBannerUdateTime;
	int   m_lastShowedBannerId;

	//--

	private void OnEnable()
	{
		// After a disable the current id is also -1, so any offer picked now counts as new and
		// plays the change animation.
		m_lastShowedBannerId = -1; // for animation
		SwitchToNextBanner();
		StartUpdateCoroutine();

		SpecialOffersManager.instance.OnRefreshed += OnOffersRefreshed;
	}

	private void OnDisable()
	{
		if (SpecialOffersManager.instance != null)
		{
			SpecialOffersManager.instance.OnRefreshed -= OnOffersRefreshed;
		}

		StopUpdateCoroutine();
	}

	//--

	private void UpdateBannerShowingState()
	{
		// turnoff banner if nothing special
		if (m_currentOfferId == -1)
		{
			UIUtils.SetActive(bannerUIRoot, false);
			return;
		}


		// update banner
		UIUtils.SetActive(bannerUIRoot, true);
		iconSprite.SetIcon(m_storeItemOffer.id);

		// show change and rewind if shows banner with new id
		if (m_lastShowedBannerId != m_currentOfferId)
		{
			m_lastShowedBannerId = m_currentOfferId;
			
			if (changeAnimation)
			{
				changeAnimation.Rewind();
				changeAnimation.Play();
			}				
		}

		UpdateBannerTimer();
	}

	//--

	private void StartUpdateCoroutine()
	{
		if (m_bannerUpdateCoroutine != null)
			return;
		m_bannerUpdateCoroutine = StartCoroutine(BannerUpdateCoroutine());
	}

	private void StopUpdateCoroutine()
	{
		if (m_bannerUpdateCoroutine != null)
		{
			StopCoroutine(m_bannerUpdateCoroutine);
			m_bannerUpdateCoroutine = null;
		}
		
		// Clearing the id makes the next search start from the first running offer, because
		// IndexOf(-1) gives -1.
		m_currentOfferId   = -1;
		m_storeItemOffer   = null;
		m_specialOfferMeta = null;
	}
	void SwitchToNextBanner()
	{
		m_nextBannerUdateTime = Time.realtimeSinceStartup + oneBannerTimeSecs;
		// If the manager is not ready, the current id is kept and only the display is refreshed.
		// After a disable that id is -1, so the banner stays hidden.
		if (!SpecialOffersManager.instance.IsReady())
		{
			UpdateBannerShowingState();
			return;
		}

		var currentOffers = SpecialOffersManager.instance.GetActualOffersIds();

		m_currentOfferId = GetNextBannerId(currentOffers, m_currentOfferId);

		if (m_currentOfferId != -1)
		{
			m_specialOfferMeta = SpecialOffersManager.instance.GetAssociatedOfferMeta(m_currentOfferId);
			if (m_specialOfferMeta != null)
			{
				m_storeItemOffer = SpecialOffersManager.instance.FindSpecialStoreItem(m_specialOfferMeta.shopItemId);
			}
			
			// An offer with no meta or no store item is dropped, which hides the banner until the
			// next switch.
			if (m_specialOfferMeta == null || m_storeItemOffer == null)
			{
				Debug.LogWarning("Cannot find SpecialOfferMeta or StoreItem for: " + m_currentOfferId);
				m_currentOfferId   = -1;
			}
		}

		UpdateBannerShowingState();
	}

	/// Selects next banner to show, priority:
	///  -  Next banner with id > currentOfferId
	///  -  First banner in list
	///  -  none of above - return -1
	int GetNextBannerId(List<int> currentOffers, int lastOfferId)
	{
		int firstTimerOfferIndex = -1;
		int firstTimerOfferIndexAfterLast = -1; // -1 means not found 

		// Example: offers [3, 7, 9], with last id 7 at index 1 and timers running on 3 and 9,
		// returns 9. With last id 9 nothing follows, so the search wraps to 3. An unknown last id
		// gives index -1, so the first running offer is picked.
		int curIndexLast = currentOffers.IndexOf(lastOfferId); 
		for (int i = 0; i < currentOffers.Count; ++i)
		{
			bool isActiveTimerOffer = SpecialOffersManager.instance.IsTimerOfferAndTimeNotOver(currentOffers[i]);                       
			if (isActiveTimerOffer)
			{
				if (firstTimerOfferIndex == -1)
					firstTimerOfferIndex = i;
				
				if (i > curIndexLast && firstTimerOfferIndexAfterLast == -1)
					firstTimerOfferIndexAfterLast = i;
			}
		}
		
		if (firstTimerOfferIndexAfterLast != -1)
			return currentOffers[firstTimerOfferIndexAfterLast];
		if (firstTimerOfferIndex != -1)
			return currentOffers[firstTimerOfferIndex];
		
		return -1;
	}

	IEnumerator BannerUpdateCoroutine()
	{
		UpdateBannerTimer();

		while (true)
		{
			yield return new WaitForSecondsRealtime(updateTime);
			bool needSwitch = false;

			if (m_currentOfferId != -1)
			{
				// refresh banner if timer become zero or timer is over
				needSwitch = UpdateBannerTimer();
			}
		
			// The deadline is set in SwitchToNextBanner, so each banner stays for about
			// oneBannerTimeSecs, rounded up to the next tick.
			if (needSwitch || Time.realtimeSinceStartup > m_nextBannerUdateTime)
			{
				SwitchToNextBanner();
			}
		}
	}

	void OnOffersRefreshed()
	{
		SwitchToNextBanner();
	}

	bool UpdateBannerTimer()
	{
		if (m_currentOfferId != -1 && m_storeItemOffer != null)
		{
			int timerValue = m_storeItemOffer.GetTimeoutLeft();
			timer.text = UIUtils.TimeToString(timerValue, true);
			
			return (timerValue <= 0); 
		}

		return false;
	}

	// BUTTON HANDLER //

	public void OnClick()
	{
		var windowContext = UIShopContext.Show(
			GameNotifyManager.instance.CurrentContextOwner(), StoreItemType.Special,
			UIShopContext.ShopEnteredReasonType.SPTimerBanner, true);
		
		if (windowContext != null)
			windowContext.TryFocusItem(m_storeItemOffer);
	}
}
