/*
 * Fills the shop's description text: a fixed localized line for the Reward category, otherwise a
 * no-ads message that includes the remaining no-ads time while any is left, refreshed from Update.
 */
using DI;
using TMPro;
using UnityEngine;

public class ShopDescriptionPanel : MonoBehaviour
{
    public TextMeshProUGUI descriptionText;

    readonly Utils.Timers.RareUpdate m_updater = new Utils.Timers.RareUpdate(1.0f);

    /// <summary>
    /// Starts as Hard, so before the first Link the panel shows the no-ads text.
    /// </summary>
    DB.Meta.StoreItemType m_curentType = DB.Meta.StoreItemType.Hard;

    public void Link(DB.Meta.StoreItemType type)
    {
        descriptionText.richText = true;
        m_curentType = type;
        if (m_curentType == DB.Meta.StoreItemType.Reward)
        {
            UIUtils.SetTextFromLocDB(descriptionText, "#ui_shop_freecash_desc");
        }
        else
        {
            UpdateBasicDescription();
        }
    }

	private void OnEnable()
    {
        UpdateBasicDescription();
    }

	private void Update()
    {
        // Rebuilds the text only when the updater, fed each frame's delta time, reports ready,
        // instead of on every frame.
        if (m_curentType != DB.Meta.StoreItemType.Reward
            && m_updater.IsReady(Time.deltaTime) == true)
        {
            UpdateBasicDescription();
        }
    }

    private void UpdateBasicDescription()
    {
        //check no ads timer
        string str;
        long nextNoAdsTime = DependencyInjector.Resolve<Ads.AdsManager>().GetNoAdsTimeLeft();
        if (nextNoAdsTime > 0)
        {
            // A positive remaining time is cast to int and formatted into the timed message; zero
            // or less gives the plain one.
            string timeLetters = UIUtils.FormatTimeWithLetters((int)nextNoAdsTime);
            str = string.Format(LocDB.Get("#shop_no_ads_timer_description"), timeLetters);;
        }
        else
        {
            str = LocDB.Get("#shop_no_ads_description");
        }

        UIUtils.SetText(descriptionText, str, true);
    }
}
