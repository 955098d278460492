/*
 * Fills a delivery button with its cost and optional timer. The cost panel shows gold or coins
 * depending on isGoldOnly, and it is tinted as available only when costValue does not exceed
 * totalMoney.
 */
using Services;
using TMPro;
using UI;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Timers;

namespace Utils.UI.SmallComponents
{
    public class DeliveryButton : MonoBehaviour
    {
        public UICost costPanel;
        public Button button;
        public TextMeshProUGUI time;

        public void Setup(int costValue, int totalMoney, string timerString, bool isGoldOnly)
        {
            bool isEnabled = costValue <= totalMoney;
            if (time != null)
            {
                // A null or empty timer string clears the label.
                time.text = timerString.IsNullOrEmtpy() ? string.Empty : timerString;
            }

            DB.Meta.CostType type = isGoldOnly ? DB.Meta.CostType.Gold : DB.Meta.CostType.Coin;
            costPanel.Set(type, costValue);
            costPanel.UseAvailabilityColors(isEnabled);
        }
    }
}
