/*
 * Styles an option toggle: on gives full opacity and an underlined label, off gives half opacity
 * and no underline, and Awake starts it off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SmallComponents
{
    public class OptionToggleComponent : MonoBehaviour
    {
        private void Awake()
        {
            OnToggle(false);
        }

        public void OnToggle(bool value)
        {
            float alpha = value ? 1f : 0.5f;

            var text = GetComponentInChildren<TextMeshProUGUI>();
            text.alpha = alpha;

            if (value)
            {
                text.fontStyle |= FontStyles.Underline;
            }
            else
            {
                text.fontStyle &= ~FontStyles.Underline;
            }

            foreach (var img in GetComponentsInChildren<Image>())
            {
                // Only alpha changes, and each Image keeps its RGB colour.
                img.color = new Color(img.color.r, img.color.g, img.color.b, alpha);
            }
        }
    }
}
