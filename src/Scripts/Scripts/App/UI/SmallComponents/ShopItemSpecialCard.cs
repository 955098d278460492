/*
 * Card for one special offer, either a car or a mechanic. A non-negative card index runs the full
 * base setup, and a negative one runs a quick icon-only setup. Init then refuses offers the
 * SpecialOffersManager no longer reports as available. FillInfo adds the logo, car name and
 * discount text, and Update counts down the offer's timeout and hides the card when it ends.
 * Purchase requests and successes are reported to the analytics handler.
 */
namespace UI.SmallComponents
{
    using System;
    using DB;
    using DB.Meta;
    using DI;
    using TMPro;
    using UnityEngine;
    using global::Utils.Timers;

    public class ShopItemSpecialCard : ShopItemCard
    {
        /// <summary>
        /// Raised from DeactivateSelf just before the card hides itself because its offer's timeout
        /// reached zero.
        /// </summary>
        public event Action AboutToCloseEvent;

        [Header("Car")]
        public TextMeshProUGUI carNameText;

        [Header("Timer")]
        public TextMeshProUGUI timerText;
        public TextMeshProUGUI timeLimitedWarnText;

        [Header("Discount")]
        public TextMeshProUGUI discount;

        public SpriteArrayComponent titleLogo;

        BaseModel m_model;
        /// <summary>
        /// Limits the countdown refresh in Update to about once every 0.5 seconds; it is set never
        /// ready when there is no timer label.
        /// </summary>
        RareUpdate m_timerUpdate = new RareUpdate(0.5f);

        PelvaLixAnalyticsEventHandler m_analytics;


        /// <summary>
        /// A card whose bonuses were already given counts as inactive, even if the offer is still
        /// available.
        /// </summary>
        protected override bool IsActive()
        {
            if (m_bonusesGiven) return false;
            return SpecialOffersManager.instance.IsOfferAvailable(m_storeItem);
        }


        /// <summary>
        /// Sets only the item, its icon and its visibility, skipping the base Init.
        /// </summary>
        void FastInit(StoreItemMetaMivatro storeItem)
        {
            m_storeItem = storeItem;
            SetIconFromStoreItem();
            SetActive(true);
        }

        public override bool Init(StoreItemMetaMivatro storeItem, int cardIndex, Transform newParent = null)
        {
            if (storeItem == null)
            {
                gameObject.SetActive(false);
                return false;
            }

            // On the quick path inited stays true, so a negative index always continues to the
            // availability check.
            bool inited = true;
            if (cardIndex >= 0)
                inited = base.Init(storeItem, cardIndex, newParent);
            else
                FastInit(storeItem);

            if (inited)
            {
                m_model = DependencyInjector.Resolve<BaseModel>();
                // Returns false for an offer that is no longer available even after base setup
                // ran; the card is not hidden here.
                if (!SpecialOffersManager.instance.IsOfferAvailable(storeItem))
                    return false;

                if (timerText != null)
                {
                    // Активируем контролы если есть предел времени, иначе оставляем их скрытыми (если мы в ShopScene)
                    timerText.gameObject.SetActive(storeItem.HasTimeout());
                    timeLimitedWarnText.gameObject.SetActive(storeItem.HasTimeout());
                }
                else
                    m_timerUpdate.SetNeverReady();
                
                // Init can return before this point, which is why OnBuy and OnBuySuccess resolve
                // the handler again when it is still null.
                m_analytics = DependencyInjector.Resolve<PelvaLixAnalyticsEventHandler>();

                return true;
            }

            return false;
        }

        protected override void FillInfo()
        {
            base.FillInfo();

            if (m_storeItem != null)
            {
                // Items that are neither car nor mechanic offers get only the base fill.
                if (m_storeItem.IsSpecialOfferCar())
                    PrepareCarOffer();
                else if (m_storeItem.IsSpecialOfferMechanic())
                    PrepareMechanicOffer();
            }
        }

        private void PrepareCarOffer()
        {
            if (titleLogo != null)
            {
                var offerMeta = SpecialOffersManager.instance.GetAssociatedOfferMeta(m_storeItem);
                // The offer meta id is used directly as the sprite index for the title logo.
                titleLogo.UnsafeSetImageByIndex(offerMeta.id);
            }

            if (carNameText != null)
            {
                var car = m_model.GetById<PlayerCarMetaMivatro>(m_storeItem.carId);
                // If the car id is not found, the name falls back to an empty string.
                carNameText.text = car != null ? car.name : String.Empty;
            }

            if (discount != null)
            {
                var dp = SpecialOffersManager.instance.CalcDiscountPercent(m_storeItem);
                // Shown as a minus sign followed by the percent, so 25 becomes "-25". A zero or
                // negative discount leaves the label empty.
                discount.text = dp > 0 ? "-" + dp : String.Empty;
            }
        }

        private void PrepareMechanicOffer()
        {
            if (titleLogo != null)
            {
                var offerMeta = SpecialOffersManager.instance.GetAssociatedOfferMeta(m_storeItem);
                titleLogo.UnsafeSetImageByIndex(offerMeta.id);
            }

            if (discount != null)
            {
                var dp = SpecialOffersManager.instance.CalcDiscountPercent(m_storeItem);
                discount.text = dp > 0 ? "-" + dp : String.Empty;
            }
        }

        void Update()
        {
            if(m_storeItem == null)
            {
                return;
            }

            // Offers without a timeout never count down and never close themselves.
            if(!m_storeItem.HasTimeout())
            {
                return;
            }
            

            // The time left is read at most every 0.5 s. When it reaches 0 or below, the card
            // closes itself instead of showing a zero timer.
            if (m_timerUpdate.IsReady(Time.deltaTime))
            {
                int timeoutLeftSec = m_storeItem.GetTimeoutLeft();
                if (timeoutLeftSec > 0)
                    timerText.text = UIUtils.TimeToString(timeoutLeftSec);
                else
                    DeactivateSelf();
            }
        }

        /// <summary>
        /// Listeners are notified while the card is still active. Then the manager's banner timer
        /// for this item is removed and the object is disabled.
        /// </summary>
        void DeactivateSelf()
        {
            AboutToCloseEvent.Call();
            SpecialOffersManager.instance.RemoveBannerTimer(m_storeItem);
            gameObject.SetActive(false);
        }

        public override void OnBuy()
        {
            m_analytics = m_analytics ?? DependencyInjector.Resolve<PelvaLixAnalyticsEventHandler>();
            m_analytics.OnSpecialPurchaseRequested(m_storeItem);
            base.OnBuy();
        }



       
        protected override void OnBuySuccess(StoreItemMetaMivatro storeItem)
        {
            m_analytics = m_analytics ?? DependencyInjector.Resolve<PelvaLixAnalyticsEventHandler>();
            // Success is reported before the base handler runs.
            m_analytics.OnSpecialPurchaseSuccessful(m_storeItem);

            base.OnBuySuccess(storeItem);
        }
       
    }
}
