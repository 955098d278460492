/*
 * Fills a free race card from a FreeRaceInfo: the localized name, the finish distance, both cover
 * images and the progress bar. Set stores the info and redraws. UpdateState can be called again
 * later to refresh from the same stored info, and it needs Set to have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UI.SmallComponents;

public class FreeRaceCardPanel : MonoBehaviour
{
    [Header("Info")]
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI distanceText;

    [Header("Cover")]
    public FreeRaceCardImage coverImage;
    public FreeRaceCardImage secondCoverImage;

    [Header("Progress")]
    public Slider progress;

    private FreeRaceInfo m_raceInfo;

    public void Set(FreeRaceInfo raceInfo)
    {
        m_raceInfo = raceInfo;
        UpdateState();
    }

    public void UpdateState()
    {
        // The localization key comes from the race meta's string id, while the covers below use
        // the info's own stringId.
        string nameKey = "#ui_free_race_name_" + m_raceInfo.raceMeta.stringId;
        UIUtils.SetTextFromLocDB(nameText, nameKey, true);
        UIUtils.SetText(distanceText, m_raceInfo.finishDistanceAsString, true);

        if (coverImage != null)
        {
            // Each cover is optional and is set only when assigned.
            coverImage.Set(m_raceInfo.stringId);
        }
        if (secondCoverImage != null)
        {
            secondCoverImage.Set(m_raceInfo.stringId);
        }

        if (progress)
        {
            progress.value = m_raceInfo.progressRatio;
        }
    }
}
