/*
 * Drives one selectable car card in a list. Awake resolves the shared model, upgrade and money
 * services. LinkToCar then fills the card for one car meta: preview image, owned or locked state,
 * requirement text, price, upgrade indicator and rating. Turning the toggle on raises
 * CarToggledOnEvent with that meta. LinkToCar must run before CheckIfLastSelectedAndForceToggle,
 * because it stores the car meta and fetches the car-selection model that both of them read.
 * OnDestroy clears event subscribers and hands the loaded preview image back to the provider it
 * came from.
 */
using System;
using DB;
using DB.Meta;
using DG.Tweening;
using DI;
using DynamicModels;
using UI.SmallComponents.CarChoiceCards;
using UnityEngine;
using UnityEngine.UI;
using UI.Templates;
using UI.Previews;
using Meta = DB.Meta;

namespace UI.Templates
{
    public class CarChoiceCard : MonoBehaviour
    {
        public Toggle toggle;
        
        [Space(15)]
        public Image carPreview;

        [Header("Car Price/Drawings")]
        public CarCostPanel costPanel;

        [Space(15)]
        public CarBoughtPanel carBoughtPanel;

        [Space(15)]
        public GameObject exceptionDurabilityOrUpgrade;
        public GameObject needLevelPanel;
        public TMPro.TextMeshProUGUI levelNeeded;

        [Header("Car Rating")]
        public SmallComponents.CarInfoSetter carInfo;
        
        [Header("Garage Notifiers for Car")]
        public SmallComponents.CarTileCardNotifier carTileCardNotifier;
        
        /// <summary>
        /// Raised only when the toggle turns on, never when it turns off; Reset drops every
        /// subscriber.
        /// </summary>
        public event Action<Meta.PlayerCarMetaMivatro> CarToggledOnEvent;

        /// <summary>
        /// Set by LinkToCar; protected so subclasses can pass the same car to their own events.
        /// </summary>
        protected Meta.PlayerCarMetaMivatro m_linkedCarMeta;
        
        private BaseModel m_baseModel;
        private UpgradeService m_upgradeService;
        private MoneyManager m_moneyManager;
        private DynamicModels.CarSelection m_carSelection;
        
        /// <summary>
        /// Provider returned when the preview image was loaded, kept so OnDestroy can release the
        /// image through it.
        /// </summary>
        private IPreviewImageProvider m_carPreview;

        public virtual void Reset()
        {
            CarToggledOnEvent = null;
        }
        
        /// <summary>
        /// LinkToCar uses the services resolved here, so the card must be awake before it is
        /// linked.
        /// </summary>
        private void Awake()
        {
            m_baseModel = DependencyInjector.Resolve<BaseModel>();
            m_upgradeService = DependencyInjector.Resolve<UpgradeService>();
            m_moneyManager = DependencyInjector.Resolve<MoneyManager>();
        }

        private void OnDestroy()
        {
            Reset();

            if (m_carPreview != null)
            {
                m_carPreview.Free(carPreview);
                m_carPreview = null;
            }
        }

        public void LinkToCar(Meta.PlayerCarMetaMivatro carMeta)
        {
            m_linkedCarMeta = carMeta;
            
            int carId = m_linkedCarMeta.id;
            
            // Fetched on the first link only and reused when the same card is linked again.
            m_carSelection = m_carSelection ?? DynamicModels.DynamicModelManager.Get<DynamicModels.CarSelection>();

            m_carPreview = UIUtils.LoadCarPreviewImage(m_linkedCarMeta, carPreview);

            DisableAllPanels();
            
            // Hard-coded cars count as owned whether or not the selection model records a
            // purchase.
            bool isBought = m_linkedCarMeta.isHardCodedCar || m_carSelection.IsCarPurchased(carId);

            carBoughtPanel.SetIsPurchased(isBought);
            carBoughtPanel.SetIsDelivering(false);

            UpdateUpgradeNotifier(carId);

            // The requirement and price panels start hidden, and only the unbought branch below
            // shows them again.
            UIUtils.SetActive(needLevelPanel, false);
            UIUtils.SetActive(costPanel, false);

            if (carTileCardNotifier != null)
            {
                carTileCardNotifier.SetCarId(carId);
            }

            if (!isBought)
            {
                // An unbought car that is not yet available shows the delivering state and what
                // unlocks it.
                if (!m_carSelection.IsCarAvailable(carId))
                {
                    carBoughtPanel.SetIsPurchased(false);
                    carBoughtPanel.SetIsDelivering(true);
                    if (needLevelPanel != null)
                    {
                        // Stage-restricted cars show the chapter of their stage, which is the race
                        // chain id plus one, so raceChainId 0 reads as chapter 1; other cars show
                        // the required player level.
                        if (m_linkedCarMeta.IsStageRestricted())
                        {
                            var stage = m_baseModel.GetById<Meta.StageMetaMivatro>(m_linkedCarMeta.stageId);
                            if (stage != null)
                            {
                                UIUtils.SetTextLocTagFormat(levelNeeded, "#ui_gChapterRequired_short", stage.raceChainId + 1);
                            }
                            else
                            {
                                Debug.LogError("Stage not found by id: " + m_linkedCarMeta.stageId);
                            }
                        }
                        else
                        {
                            levelNeeded.text = string.Format("{0} {1}", LocDB.Get("#ui_gLevel"), m_linkedCarMeta.level);
                        }
                        needLevelPanel.SetActive(true);
                    }
                }
                else
                {
                    carBoughtPanel.SetIsPurchased(true);
                }
                
                // Every unbought car shows its price, whether or not it is available.
                UIUtils.SetActive(costPanel, true);
                costPanel.Link(m_linkedCarMeta);
            }

            carInfo.SetCar(carId);
        }

        /// <summary>
        /// Needs LinkToCar first, since it reads the selection model and the linked car that
        /// LinkToCar sets.
        /// </summary>
        public void CheckIfLastSelectedAndForceToggle()
        {
            var lastSelectedId = m_carSelection.GetLastSelectedCarId();
            if (m_linkedCarMeta.id == lastSelectedId)
            {
                toggle.isOn = true;
                // Raises the event directly, because setting isOn on a toggle that is already on
                // produces no value-change notification.
                ForceToggle();
            }
        }

        public void OnToggle(bool newValue)
        {
            if (newValue && CarToggledOnEvent != null)
            {
                CarToggledOnEvent(m_linkedCarMeta);
            }
        }
        
        private void DisableAllPanels()
        {
            carBoughtPanel.gameObject.SetActive(false);
        }
        
        private void ForceToggle()
        {
            if (toggle != null && toggle.isOn)
            {
                OnToggle(true);
            }
        }
        
        /// <summary>
        /// Shows the upgrade indicator when at least one currently available upgrade for this car
        /// is not in progress, is below its maximum level and is affordable at its next level. It
        /// stops at the first such upgrade.
        /// </summary>
        private void UpdateUpgradeNotifier(int carId)
        {
            if (exceptionDurabilityOrUpgrade == null) return;
            
            exceptionDurabilityOrUpgrade.SetActive(false);
            
            var availableUpgradeNames = Meta.UpgradeMetaMivatro.currentlyAvailableUpgrades;
            for (int i = 0; i < availableUpgradeNames.Length; i++)
            {
                var upgradeName = availableUpgradeNames[i];
                var maxUpgradeLevel = m_upgradeService.GetUpgradesCount(upgradeName);
                var currentUpgradeLevel = m_upgradeService.GetInstalledUpgradeLevel(carId, upgradeName);
                var isUpgradeProcessing = m_upgradeService.GetUpgradeInProcess(carId, upgradeName);
    
                if (isUpgradeProcessing == null && maxUpgradeLevel > currentUpgradeLevel)
                {
                    // Prices the next level. With 5 levels and level 2 installed, it asks for the
                    // cost of level 3 and compares that with the player's total money.
                    var modificationLevel = currentUpgradeLevel + 1;
                    var cost = m_upgradeService.GetUpgradeCost(upgradeName, modificationLevel, carId);
                        
                    if (m_moneyManager.totalMoney >= cost)
                    {
                        exceptionDurabilityOrUpgrade.SetActive(true);
                        return;
                    }
                }
            }
        }
    }
}
