/*
 * Displays one car as a selectable card for a race: preview image, car info, its rating compared
 * with the stage rating, and a lock overlay when the car's class is above the allowed maximum.
 * LinkToCar stores the data and subscribes to the upgrade service, so installing an upgrade on
 * this car redraws the card. OnDisable unsubscribes and forgets the service, and OnDestroy
 * releases the preview image. A click raises SelectCarAndRideEvent with the linked car.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils.UI;
using System;
using DB.Meta;

namespace SmallComponents.CarChoiceCards
{
    using UI.Previews;
    using UI.SmallComponents;

    public class RaceCarChoiceCard : MonoBehaviour
    {
        [Header("Car")]
        public Image carImage;
        public UI.SmallComponents.CarInfoSetter carInfo;

        [Header("Rating")]
        public CarAndStageRatingComparisionView ratingComparision;

        [Header("State")]
        public GameObject carLock;

        private IPreviewImageProvider m_carPreview;
        private PlayerCarMetaMivatro m_car;
        private UpgradeService m_carUpgradeService;
        private int m_stageRating;
        private CarClass m_maxCarClass;

        public event Action<PlayerCarMetaMivatro> SelectCarAndRideEvent;

        public void LinkToCar(PlayerCarMetaMivatro car, int stageRating,
            CarClass maxCarClass, UpgradeService service, bool isPolice = false)
        {
            m_car = car;
            m_stageRating = stageRating;
            m_maxCarClass = maxCarClass;
            m_carPreview = UIUtils.LoadCarPreviewImage(m_car, carImage, isPolice);

            // Subscribes only when no service is held, so the handler is never added twice; later
            // links keep the held service and ignore the one passed in. After OnDisable clears it,
            // the next link subscribes again.
            if (m_carUpgradeService == null)
            {
                m_carUpgradeService = service;
                m_carUpgradeService.UpgradeInstalledEvent += OnUpgradeInstalled;
            }

            UpdateCard();
        }

        private void UpdateCard()
        {
            carInfo.SetCar(m_car);
            SetRatingComparationActive(true);
            ratingComparision.Link(m_car.id, m_stageRating, m_carUpgradeService);
            // CarClass.None means no class limit; otherwise the lock shows only for a car whose
            // class compares above the maximum, so a car of exactly the maximum class stays
            // unlocked.
            bool hidden = (m_maxCarClass != CarClass.None) && (m_car.carClass > m_maxCarClass);
            UIUtils.SetActive(carLock, hidden);
        }

        private void OnDisable()
        {
            if (m_carUpgradeService != null)
            {
                m_carUpgradeService.UpgradeInstalledEvent -= OnUpgradeInstalled;
                m_carUpgradeService = null;
            }
        }

        private void OnUpgradeInstalled(int carId, UpgradeName upgradeType, int upgradeLevel)
        {
            // The event fires for upgrades on any car; the card redraws only for its own car.
            if (carId == m_car.id)
            {
                UpdateCard();
            }
        }

        public void SetRatingComparationActive(bool value)
        {
            UIUtils.SetActive(ratingComparision, value);
        }

        public void OnClick()
        {
            SelectCarAndRideEvent.Call(m_car);
        }

        private void OnDestroy()
        {
            if (m_carPreview != null)
            {
                // Hands the image back to the provider that loaded it in LinkToCar.
                m_carPreview.Free(carImage);
                m_carPreview = null;
            }
        }
    }
}
