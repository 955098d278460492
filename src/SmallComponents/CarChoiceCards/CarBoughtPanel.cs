/*
 * Toggles a panel and its mark from the purchase and delivery flags; each setter shows its object
 * when its flag is false.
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
    public class CarBoughtPanel : MonoBehaviour
    {
        public GameObject mark;

        public void SetIsPurchased(bool can)
        {
            // Passing true hides the whole panel and passing false shows it.
            gameObject.SetActive(!can);
        }

        public void SetIsDelivering(bool delivering)
        {
            // The mark is hidden while the car is delivering.
            mark.SetActive(!delivering);
        }
    }
}
