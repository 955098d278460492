/*
 * Fills one VIP level's description card from the database. Link marks the card selected when its
 * level is the current VIP level. It then shows the level name, the price of its delivery in a
 * color that tells whether the VIP score covers it, and the level's bonuses.
 */
using System;
using DB.Meta;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class VIPDescCard : MonoBehaviour
{
    public int vipLevel = 1;
    public int vipDeliveryID = 1;
    public TextMeshProUGUI title;

    [Space]
    public TextMeshProUGUI mechBonus;
    public TextMeshProUGUI upgradeBonus;
    public TextMeshProUGUI fuelBonus;
    public TextMeshProUGUI casheBonus;
    public TextMeshProUGUI boostBonus;

    [Space]
    public GameObject selection;

    [Space]
    public TextMeshProUGUI price;
    public Color notEnoughPriceColor = Color.red;
    public TextMeshProUGUI hardPrice;

    /// <summary>
    /// Price color captured in Awake and used when the score is enough.
    /// </summary>
    private Color m_goodPriceColor;

    private void Awake()
    {
        m_goodPriceColor = price.color;
    }

    public void Link(VIPService vipSerice)
    {
        UIUtils.SetActive(selection, vipLevel == vipSerice.currentVIPLevel);

        var level = VIPService.GetVIPLevelFromDB(vipLevel);
        // The selection marker is already updated before this early return; the other texts keep
        // their previous values.
        if (level == null)
        {
            return;
        }

        title.text = UIVIPInfoWindowContext.GetVIPLevelNameVIP(level);

        var delivery = VIPService.GetVIPDeliveryFromDB(level.delivery30scoreId);
        if (delivery != null)
        {
            price.text = delivery.price.ToString();
            UIUtils.ForceHorizontalLayoutForContentSizeFitterGroup(price);

            // Example: a price of 500 with vipScore 400 shows notEnoughPriceColor; a vipScore of
            // 500 or more shows the captured color.
            price.color = delivery.price <= vipSerice.vipScore ? m_goodPriceColor : notEnoughPriceColor;
            UIUtils.SetText(hardPrice, delivery.hardPrice.FormatCash(), true);
        }

        mechBonus.text = level.maxMechanics.ToString();
        upgradeBonus.text = String.Format("{0}%", level.upgradeDeliveryBoost);
        fuelBonus.text = String.Format("{0}%", level.fuelRestoreBoost);
        casheBonus.text = String.Format("{0}%", level.softIncomeBoost);
        boostBonus.text = String.Format("{0}", level.maxFreeBoosters);
    }
}
