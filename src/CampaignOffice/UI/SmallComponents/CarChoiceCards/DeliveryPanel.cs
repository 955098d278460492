/*
 * Shows a countdown for a car while it is being delivered, and hides itself once the delivery
 * model says the car is no longer delivering. LinkToCar must run first: until it stores the car id
 * and fetches the delivery model, Update returns at once, and after that the delivery check runs
 * only when the throttling gate reports ready.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using DI;
using Utils.Timers;
using UI.SmallComponents.CarChoiceCards;

namespace UI.SmallComponents.CarChoiceCards
{
    public class DeliveryPanel : MonoBehaviour
    {
        public TextMeshProUGUI timerText;

        private int m_carId;
        private DynamicModels.CarDelivery m_carDelivery;
        /// <summary>
        /// Gate polled in Update with the frame delta; the delivery state is refreshed only on
        /// frames where it reports ready.
        /// </summary>
        private RareUpdate  m_updater= new RareUpdate(0.8f);

        public void LinkToCar(DB.Meta.PlayerCarMetaMivatro car)
        {
            gameObject.SetActive(true);
            m_carId = car.id;
            m_carDelivery = DynamicModels.DynamicModelManager.Get<DynamicModels.CarDelivery>();
            // Resets the gate each time the panel is linked to a car.
            m_updater.Reset(-1f);
        }

        private void Update()
        {
            if (m_carDelivery == null )
            {
                return;
            }

            if (m_updater.IsReady(Time.deltaTime))
            {
                bool delivering = m_carDelivery.IsCarDelivering(m_carId);
                // Deactivating the object stops Unity from calling Update, so once delivery ends
                // the panel stays hidden until LinkToCar activates it again.
                gameObject.SetActive(delivering);

                if (delivering)
                {
                    UIUtils.SetTimerText(timerText, m_carDelivery.GetDeliveryTimer(m_carId), true);
                }
            }
        }
      
    }
}
