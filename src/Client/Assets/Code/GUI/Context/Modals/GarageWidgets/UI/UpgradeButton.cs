/*
 * Drives an upgrade button's cost, timer and VIP bonus labels. Awake remembers the top padding of
 * the layout group holding costText, so SetPadding can drop it to zero for centering and later
 * restore the original value. Set and SetTimer both refresh the VIP bonus label through a static
 * helper that other panels also call.
 */
using DB.Meta;
using TMPro;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using Services;

public class UpgradeButton : MonoBehaviour
{
    public TextMeshProUGUI costText;
    public TextMeshProUGUI timerText;
    public TextMeshProUGUI vipBonusText;

    private HorizontalLayoutGroup m_topHorizLayoutGroup;
    private int m_topHorizGroupPadding;

    private void Awake()
    {
        if (costText != null)
        {
            m_topHorizLayoutGroup = costText.transform.parent.GetComponent<HorizontalLayoutGroup>();
            if (m_topHorizLayoutGroup != null)
            {
                m_topHorizGroupPadding = m_topHorizLayoutGroup.padding.top;
            }
        }
    }

    public void SetPadding(bool toCenter)
    {
        if (m_topHorizLayoutGroup != null)
        {
            // The padding is read, changed and assigned back as a whole, so the layout group's
            // setter sees the new value.
            RectOffset padding = m_topHorizLayoutGroup.padding;
            padding.top = toCenter ? 0 : m_topHorizGroupPadding;
            m_topHorizLayoutGroup.padding = padding;
        }
    }

    public void Set(string cost, string timer)
    {
        SetCost(cost);
        SetTimerValue(timer);
        UpdateVIPBonusText(vipBonusText);
    }

    public void SetCost(string value)
    {
        UIUtils.SetText(costText, value);
    }

    public void SetTimer(float seconds)
    {
        SetTimerValue(UIUtils.TimeToString(seconds));
        UpdateVIPBonusText(vipBonusText);
    }

    private void SetTimerValue(string value)
    {
        UIUtils.SetText(timerText, value);
    }

    public static void UpdateVIPBonusText(TextMeshProUGUI vipBonusText)
    {
        if (vipBonusText == null)
        {
            return;
        }

        // With no current VIP level the label is hidden. Otherwise it shows the delivery boost as
        // a reduction; for example, a boost of 20 reads "-20%".
        VIPLevelsMetaMivatro vipLevel = VIPService.GetCurrentVIPLevelFromDB();

        if (vipLevel == null)
        {
            UIUtils.SetActive(vipBonusText, false);
        }
        else
        {
            UIUtils.SetActive(vipBonusText, true);
            UIUtils.SetText(vipBonusText, string.Format("-{0}%", vipLevel.upgradeDeliveryBoost));
        }
    }
}
