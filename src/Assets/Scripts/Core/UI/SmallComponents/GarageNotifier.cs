/*
 * Shows up to three garage badges: new unseen cars at the player's level, upgrades available for a
 * car, and upgrades reported as processed. UpdateState recomputes all three through NotifierUtils
 * and reports whether any is shown. It runs on SetCarId, on a throttled Update in UPDATE mode, or
 * when an owner calls it in MANUAL mode. The player level is cached from PlayerLevelChangedEvent
 * while the component is enabled.
 */
using DI;
using SaveData;
using UnityEngine;
using UnityEngine.UI;
using Utils.Timers;

namespace UI.SmallComponents
{
    public class GarageNotifier : MonoBehaviour, IGarageNotifier
    {
        public GameObject newCarsBody;
        public GameObject availableUpgradesBody;
        public GameObject processedUpgradesBody;
        
        private PlayerManager m_playerManager;
        private CarSelectionSaveData m_carSelectionSaveData;
        
        private GarageNotifierUpdateStateMode m_garageNotifierUpdateStateMode;
        private readonly RareUpdate m_rareUpdate = new RareUpdate(3f);
        
        private int m_playerLevel;
        /// <summary>
        /// -1 means no car has been set, so the available-upgrades check falls back to the last
        /// selected car from save data.
        /// </summary>
        private int m_carId = -1;

        private void Awake()
        {
            m_playerManager = DependencyInjector.Resolve<PlayerManager>();
            m_carSelectionSaveData = DependencyInjector.Resolve<SaveDataProxy>().Get<CarSelectionSaveData>();
        }

        private void OnEnable()
        {
            m_rareUpdate.Reset(-1f);
            m_playerManager.PlayerLevelChangedEvent += OnPlayerLevelChanged;
            // Read directly because level changes that happen while disabled never reach the event
            // handler.
            m_playerLevel = m_playerManager.GetCurrentLevel();
            // Starts hidden, so an owner calling UpdateState must do so after this runs or its
            // result is cleared.
            Hide();
        }

        private void OnDisable()
        {
            m_playerManager.PlayerLevelChangedEvent -= OnPlayerLevelChanged;
        }

        private void OnPlayerLevelChanged(int level)
        {
            m_playerLevel = level;
        }

        public void SetCarId(int carId)
        {
            m_carId = carId;
            UpdateState();
        }

        public void SetUpdateStateMode(GarageNotifierUpdateStateMode mode)
        {
            m_garageNotifierUpdateStateMode = mode;
        }

        public void Hide()
        {
            UIUtils.SetActive(newCarsBody, false);
            UIUtils.SetActive(availableUpgradesBody, false);
            UIUtils.SetActive(processedUpgradesBody, false);
        }

        private void Update()
        {
            // In any mode other than UPDATE, the badges refresh only through explicit calls.
            if (m_garageNotifierUpdateStateMode != GarageNotifierUpdateStateMode.UPDATE)
            {
                return;
            }

            if (!m_rareUpdate.IsReady(Time.deltaTime))
            {
                return;
            }
            
            UpdateState();
        }

        public bool UpdateState()
        {
            bool newCarsState = UpdateNewCarsState();
            bool availableUpgradesState = UpdateAvailableUpgradesState();
            bool processedUpgradesState = UpdateProcessedUpgradesState();

            // All three are computed before combining, so each body's visibility is refreshed even
            // when an earlier check is already true.
            return newCarsState || availableUpgradesState || processedUpgradesState;
        }

        private bool UpdateNewCarsState()
        {
            if (newCarsBody == null)
            {
                return false;
            }

            bool hasCarsToSee = NotifierUtils.HasNewNotSeenCars(m_playerLevel);
            
            // SetActive is called only when the state differs, which skips redundant activation
            // changes.
            if (newCarsBody.activeSelf != hasCarsToSee)
            {
                newCarsBody.SetActive(hasCarsToSee);
            }

            return hasCarsToSee;
        }

        private bool UpdateAvailableUpgradesState()
        {
            if (availableUpgradesBody == null)
            {
                return false;
            }

            int carId = m_carId == -1 ? m_carSelectionSaveData.lastCarSelectedId : m_carId;
            var hasUpgradesToShow = NotifierUtils.HasAvailableUpgrades(carId);
            
            if (availableUpgradesBody.activeSelf != hasUpgradesToShow)
            {
                availableUpgradesBody.SetActive(hasUpgradesToShow);
            }

            return hasUpgradesToShow;
        }

        private bool UpdateProcessedUpgradesState()
        {
            if (processedUpgradesBody == null)
            {
                return false;
            }
            
            // Unlike the available-upgrades check, this passes m_carId unchanged, including -1.
            var hasProcessedUpgrades = NotifierUtils.HasAnyUpgradesProcessed(m_carId);
            
            if (processedUpgradesBody.activeSelf != hasProcessedUpgrades)
            {
                processedUpgradesBody.SetActive(hasProcessedUpgrades);
            }

            return hasProcessedUpgrades;
        }
    }
}
