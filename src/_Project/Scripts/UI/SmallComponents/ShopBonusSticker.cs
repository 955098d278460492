/*
 * Tints and labels a bonus sticker from a store item's bonus priority and percent, or hides the
 * sticker when the item has no bonus to show.
 */
using TMPro;
using UI.ClientScreens.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SmallComponents
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class ShopBonusSticker : MonoBehaviour
    {
        static readonly Color[] s_colors = {UIUtils.HexToColor("62ac00"), UIUtils.HexToColor("ffba00"), UIUtils.HexToColor("e15e06"), UIUtils.HexToColor("c62818"), UIUtils.HexToColor("7a0000")};
        private Image m_image;
        private TextMeshProUGUI m_bonusText;

        public void Setup(DB.Meta.StoreItemMetaMivatro storeItem)
        {
            // bonusPriority picks a color one-based: priority 3 with bonusPercent 20 uses
            // s_colors[2] and reads "+20%" followed by the localized bonus word, while priority 0,
            // a priority above the table's five entries, or a percent of 0 hides the sticker.
            int index = storeItem.bonusPriority - 1;
            bool active = index >= 0 && index < s_colors.Length && storeItem.bonusPercent > 0;
            if (active)
            {
                // Components are looked up on first use and cached.
                m_image = m_image ?? GetComponent<Image>();
                m_image.color = s_colors[index];

                if (m_bonusText == null)
                {
			        m_bonusText = GetComponent<TextMeshProUGUI>() ?? GetComponentInChildren<TextMeshProUGUI>();
                }
                UIUtils.SetText(m_bonusText, string.Format("+{0}% {1}", storeItem.bonusPercent, LocDB.Get("#inapp_bonus")), true);
            }
            UIUtils.SetActive(gameObject, active);
        }
    }
}
