/*
 * Shows a free race's cover icon, chosen by the configured icon type and the race's string id, and
 * can switch the cover to a locked material and back. Awake records the image's starting material
 * so that SetLocked(false) can restore it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.SmallComponents
{
    public class FreeRaceCardImage : MonoBehaviour
    {
        public Image coverImage;
        public Material lockedMaterial;

        private Material m_material;

        public FreeRaceCoverIconType iconType = FreeRaceCoverIconType.First;

        void Awake()
        {
            m_material = coverImage.material;
        }

        public void Set(string stringId)
        {
            // A null or empty id leaves the current sprite as it is.
            if (stringId.IsNullOrEmtpy()) return;
            if (coverImage != null)
            {
                var img = FreeRaceUIUtils.GetIcon(iconType, stringId);
                // The image is hidden when no icon is found for the id.
                coverImage.enabled = img != null;
                coverImage.sprite = img;
            }
        }

        public void SetLocked(bool value)
        {
            coverImage.material = value ? lockedMaterial : m_material;
        }
    }
}
