/*
 * Writes a car's name, its class number and its current and maximum rating into text fields.
 * UpdateState picks the car: in the garage state it shows the current car, elsewhere the last
 * selected one, and it hides itself when there is no car selection model or no current car.
 * OnEnable shows the rating star only in the garage state and calls UpdateState when
 * updateOnEnable is set. SetCar can also be called directly with an id or a meta object.
 */
using TMPro;
using UnityEngine;
using DynamicModels;
using DB.Meta;

namespace UI.SmallComponents
{
    public class CarInfoSetter : MonoBehaviour
    {
        public bool updateOnEnable;

        public GameObject ratingStar;
        public TextMeshProUGUI ratingText;
        public TextMeshProUGUI maxRatingText;

        public TextMeshProUGUI carNameText;
        public TextMeshProUGUI carClassText;
        
        private DynamicModels.CarSelection m_carSelection;

        void OnEnable()
        {
            if (ratingStar)
            {
                ratingStar.SetActive(States.IsCurrent<GarageGUIState>());
            }

            if (updateOnEnable)
            {
                UpdateState();
            }
        }

        public void UpdateState()
        {
            // The panel is hidden when there is no current car, even outside the garage where the
            // last selected car would be shown.
            if ((GetCarSelection() == null) || (GetCarSelection().hasCurrentCar == false))
            {
                gameObject.SetActive(false);
                return;
            }

            if (States.IsCurrent<GarageGUIState>())
            {
                SetCurrentCar();
            }
            else
            {
                SetSelectedCar();
            }
        }

    	public void SetCar(int carId)
    	{
    		// A null meta from the selection makes the overload below return without changing
    		// anything.
    		PlayerCarMetaMivatro car = GetCarSelection().GetCarMeta(carId);
    		SetCar(car);
    	}

        public void SetCar(PlayerCarMetaMivatro carMeta)
        {
            if (carMeta == null)
            {
                return;
            }

            // Reactivates the object, which undoes the hide in UpdateState.
            gameObject.SetActive(true);
            SetRatingTextByCarId(carMeta.id);

            UIUtils.SetText(carNameText, carMeta.name, false);
            // The class is shown as the enum's integer value.
            UIUtils.SetText(carClassText, ((int)carMeta.carClass).ToString(), false);
        }

        private void SetSelectedCar()
        {
            SetCar(GetCarSelection().GetLastSelectedCarId());
        }

        private void SetCurrentCar()
        {
            SetCar(GetCarSelection().currentCarId.Value);
        }

        private void SetRatingTextByCarId(int carId)
        {
            UIUtils.SetText(ratingText, UpgradeService.instance.GetOveralCarRating(carId).ToString(), false);
            UIUtils.SetText(maxRatingText, UpgradeService.instance.GetMaxCarRating(carId).ToString(), false);
        }
        
        private DynamicModels.CarSelection GetCarSelection()
        {
            // Fetches the model on first use and caches it; while Get returns null, the fetch is
            // tried again on every call.
            return m_carSelection ?? (m_carSelection = DynamicModelManager.Get<DynamicModels.CarSelection>());
        }
    }
}
