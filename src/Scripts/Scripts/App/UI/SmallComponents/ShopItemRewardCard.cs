/*
 * Shop card for one reward item in a rotating sequence. A card is enabled and scaled up only when
 * its index matches the saved next-reward index and its timeout has run out. A successful purchase
 * advances that saved index, so the next card in the sequence takes over.
 */
namespace UI.SmallComponents
{
    using DI;
    using DB.Meta;
    using SaveData;

	using UnityEngine;
    using Utils;

    [RequireComponent(typeof(CanvasGroup))]
	public class ShopItemRewardCard : ShopItemTimedCardBase
    {
		public GameObject interactiveObject;
		public float interactiveScaleFactor = 1.2f;

		CanvasGroup m_canvasGroup;

		const float ALPHA_INTERACTABLE = 1f;
		const float ALPHA_NOT_INTERACTABLE = 0.3f;

		SaveDataProxy m_saveDataManager;
		int m_rewardIndex;

        protected override bool useGetIfNoCost => true;

        public override bool Init(StoreItemMetaMivatro storeItem, int cardIndex, Transform newParent)
		{
            m_saveDataManager = DependencyInjector.Resolve<SaveDataProxy>();
            
            m_canvasGroup = m_canvasGroup ?? GetComponentInChildren<CanvasGroup>();
            
            // Set before base.Init so that the base initialisation already sees it as false.
            m_needFillPrice = false;
            
            if(!base.Init(storeItem, cardIndex, newParent))
            {
                return false;
            }

            // A reward card must have a timeout; without one, Init reports failure even though
            // base setup has already run.
            if(storeItem == null || !storeItem.HasTimeout())
            {
                return false;
            }


			// The card index is its place in the sequence, compared with the saved next index in
			// IsNextToShow.
			m_rewardIndex = cardIndex;
            
			UpdateTimerState();

			return true;
		}

        public override void OnBuy()
        {
            // Purchases of items whose type is not Reward are ignored.
            if(m_storeItem.itemType == StoreItemType.Reward)
            {
                base.OnBuy();
            }
        }


		bool IsNextToShow()
		{
            IapStoreSaveData iapSd = m_saveDataManager.Get<IapStoreSaveData>();

            var nextAdsGift = iapSd.nextRewardAdsIndex;

            return m_rewardIndex == nextAdsGift;
		}

        protected override void OnBuySuccess(StoreItemMetaMivatro storeItem)
        {
            base.OnBuySuccess(storeItem);

            var storeItemList = ShopContent.GetStoreItems(StoreItemType.Reward);

            IapStoreSaveData iapSd = m_saveDataManager.Get<IapStoreSaveData>();

            var nextAdsGift = iapSd.nextRewardAdsIndex;

            // Wraps around the number of Reward items; for example, with 3 items, index 2 becomes
            // 3 and then resets to 0.
            nextAdsGift++;

            if(nextAdsGift >= storeItemList.Count)
            {
                nextAdsGift = 0;
            }

            iapSd.SetNextRewardAdsIndex(nextAdsGift);
        }

        protected override void OnUpdateTimerState(bool isAvaliableFromTimeout)
        {
            // A card is live only when its timer has finished and it is next in the sequence;
            // every other card stays dimmed at normal scale.
            var current = isAvaliableFromTimeout && IsNextToShow();

            if(m_canvasGroup != null)
            {
                m_canvasGroup.interactable = current;
                m_canvasGroup.alpha = current ? ALPHA_INTERACTABLE : ALPHA_NOT_INTERACTABLE;
            }

            if(interactiveObject != null)
            {
                interactiveObject.transform.localScale = Vector3.one * (current ? interactiveScaleFactor : 1f);
            }
        }
    }
}
