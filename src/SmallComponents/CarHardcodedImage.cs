/*
 * Shows a car's icon, picked by icon type, and the car's name, looked up by id in the full car
 * list.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.SmallComponents
{
    public class CarHardcodedImage : MonoBehaviour
    {
        public Image carImage;
        public TextMeshProUGUI carNameText;

        public CarIconType iconType = CarIconType.Small;

        public void Set(int id)
        {
            // A negative id leaves the image and the name untouched.
            if (id < 0) return; //-1 is for draws

            // Id 0 passes the check above but hides both the image and the name; only positive ids
            // show them.
            bool enabled = id > 0;

            if (carImage != null)
            {
                var img = CarUIUtils.GetIcon(iconType, id);
                carImage.enabled = enabled && img != null;
                carImage.sprite = img;
            }


            if (carNameText != null)
            {
                carNameText.enabled = enabled;
                var playerCar = CarServiceManager.allCars.Find(target => target.id == id);
                // An id that is not in the car list gives an empty name.
                carNameText.text = playerCar != null ? playerCar.name : string.Empty;
            }

        }
    }
}
