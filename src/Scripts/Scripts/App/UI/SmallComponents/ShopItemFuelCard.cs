/*
 * Shop card for fuel items. While enabled, it listens to the fuel service's state event and
 * re-evaluates whether the card can be used. For the two fill-to-max bonus types, a full tank both
 * dims the card and makes OnBuy show a modal message instead of buying. It also formats the
 * description text according to the bonus type.
 */
using Services;

namespace UI.SmallComponents
{
    using DB;
    using DI;
    using DB.Meta;
    using SaveData;

    using UnityEngine;

    [RequireComponent(typeof(CanvasGroup))]
    public class ShopItemFuelCard : ShopItemCard
    {
        private const float ALPHA_INTERACTABLE = 1f;
        private const float ALPHA_NOT_INTERACTABLE = 0.3f;

        FuelService m_fuelService;
        /// <summary>
        /// Resolved from the dependency injector on first access and cached; every member here goes
        /// through this property rather than the field.
        /// </summary>
        private FuelService fuelService
        {
            get
            {
                m_fuelService = m_fuelService ?? DependencyInjector.Resolve<FuelService>();
                return m_fuelService;
            }
        }

        protected override bool useGetIfNoCost => true;

        private CanvasGroup m_canvasGroup;


		private void OnEnable()
        {
            // Subscribed only while enabled, so a disabled card ignores fuel changes and keeps the
            // state it last showed.
            fuelService.FuelStateUpdatedEvent += OnFuelStateUpdated;
        }

        private void OnDisable()
        {
            fuelService.FuelStateUpdatedEvent -= OnFuelStateUpdated;
        }

        /// <summary>
        /// The current and max values are ignored because UpdateState reads the service directly.
        /// </summary>
        protected void OnFuelStateUpdated(int current, int max)
        {
            UpdateState();
        }

        protected int GetCurrentMaxFuel()
        {
            return fuelService.maxFuel;
        }

        public override void OnBuy()
        {
            // Only the fill-to-max types are refused on a full tank; AddFuel and UpgradeMax
            // purchases go ahead regardless.
            if (m_storeItem.fuelBonusType == FuelBonusType.RefuelToMax ||
                m_storeItem.fuelBonusType == FuelBonusType.AddFuelToMax)
            {
                if (fuelService.isFuelFull)
                {
                    ShowFuelAllreadyMaxMessage();
                    return;
                }
            }

            base.OnBuy();
        }

        private void ShowFuelAllreadyMaxMessage()
        {
            UIModalWindowContext.Show(m_owner, "#ui_fuel_full_caption", "#ui_fuel_full_description", "#ui_ok", (System.Action)null);
        }

        protected override void FillInfo()
        {
            base.FillInfo();
            UpdateState();
        }

        protected override void FillTexts()
        {
            if (m_storeItem != null)
            {
                var tag = m_storeItem.description;
                // Each bonus type fills the localized description with different arguments. Any
                // other type leaves the text unchanged.
                switch (m_storeItem.fuelBonusType)
                {
                    case FuelBonusType.RefuelToMax:
                        UIUtils.SetTextLocTag(descriptionText, tag);
                        break;
                    case FuelBonusType.AddFuel:
                        UIUtils.SetTextLocTagFormat(descriptionText, tag, m_storeItem.fuelBonus);
                        break;
                    case FuelBonusType.UpgradeMax:
                        // UpgradeMax shows the old and the new capacity; for example, max 100 with
                        // bonus 20 formats as 100 and 120.
                        var maxFuel = GetCurrentMaxFuel();
                        UIUtils.SetTextLocTagFormat(descriptionText, tag, maxFuel, m_storeItem.fuelBonus + maxFuel);
                        break;
                    case FuelBonusType.AddFuelToMax:
                        UIUtils.SetTextLocTagFormat(descriptionText, tag, m_storeItem.fuelBonus);
                        break;
                }
            }
        }

        protected void UpdateState()
        {
            if (m_storeItem != null)
            {
                // Other bonus types never change interactivity here, so they keep whatever state
                // the CanvasGroup already has.
                if (m_storeItem.fuelBonusType == FuelBonusType.RefuelToMax ||
                    m_storeItem.fuelBonusType == FuelBonusType.AddFuelToMax)
                {
                    SetInteractable(!fuelService.isFuelFull);
                }
            }
        }

        protected void SetInteractable(bool value)
        {
            // The CanvasGroup is guaranteed by RequireComponent and fetched only once. Alpha 0.3
            // dims the card while interactable false stops its controls from responding.
            m_canvasGroup = m_canvasGroup ?? GetComponent<CanvasGroup>();
			m_canvasGroup.interactable = value;
            m_canvasGroup.alpha = value ? ALPHA_INTERACTABLE : ALPHA_NOT_INTERACTABLE;
        }

    }
}
