/*
 * Shows a car-parts counter with its upgrade icon and an optional gold icon. Visibility is applied
 * to the first child rather than to this object, so the component itself stays active. When
 * maxCount is zero or less, that child is hidden and the labels are left untouched.
 */
using Services;
using TMPro;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class UpgradeCarPartsButton : MonoBehaviour
{
    public TextMeshProUGUI countText;
    public UpgradeImage iconImage;
    public Image goldIcon;

    public void Set(int count, int maxCount, DB.Meta.UpgradeName upgradeType, int upgradeLevel, bool showGoldIcon)
    {
        SetVisible(maxCount > 0);
        if (maxCount > 0)
        {
            countText.text = string.Format(LocDB.Get("#ui_car_parts_count"), count, maxCount);
            iconImage.Set(upgradeType, upgradeLevel);
            UIUtils.SetActive(goldIcon, showGoldIcon);
        }
    }

    private void SetVisible(bool flag)
    {
        if (transform.childCount > 0)
        {
            UIUtils.SetActive(transform.GetChild(0), flag);
        }
    }
}
