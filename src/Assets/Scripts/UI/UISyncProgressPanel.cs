/*
 * Fills a panel with one progress snapshot: level, XP, money, gold, car count, car rating and VIP
 * level. Labels use localized format strings. A null snapshot hides the whole panel.
 */
using DI;
using DB.Meta;
using TMPro;
using UnityEngine;
using Utils.UI.Context;

public class UISyncProgressPanel : MonoBehaviour
{
    public TextMeshProUGUI level;
    public TextMeshProUGUI xp;
    public TextMeshProUGUI money;
    public TextMeshProUGUI gold;
    public TextMeshProUGUI carsCount;
    public TextMeshProUGUI carsRaiting;
    public TextMeshProUGUI vipLevel;

    public void Init(ProgressEssence progress)
    {
        // The panel is hidden when there is no progress, and the labels keep their old text.
        gameObject.SetActive(progress != null);
        if (progress == null)
        {
            return;
        }

        level.text = GetKeyValueString("#ui_sync_compare_level", progress.level);
        // The "D" format writes the plain integer, so 1500 XP appears as "1500 XP".
        xp.text = progress.xp.ToString("D") + " XP";
        money.text = progress.money.FormatCash();
        gold.text = progress.gold.FormatCash();
        carsCount.text = GetKeyValueString("#ui_sync_compare_cars", progress.cars);
        carsRaiting.text = GetKeyValueString("#ui_sync_compare_ratings", progress.carsRaiting);
        VIPLevelsMetaMivatro vip = VIPService.GetVIPLevelFromDB(progress.vipLevel);
        // The VIP label is left empty when the database has no entry for that level.
        vipLevel.text = vip != null ? VIPService.GetVIPLevelName(vip, postfix: "VIP") : string.Empty;
    }

    private string GetKeyValueString(string key, int value)
    {
        // The localized string acts as a format pattern, and the value fills its {0} slot.
        return string.Format(LocDB.Get(key), value);
    }
}
