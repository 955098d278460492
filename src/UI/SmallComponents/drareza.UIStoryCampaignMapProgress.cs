/*
 * Moves the player marker on the story map to the country point of the last unlocked story chapter
 * and shows that chapter's name as the caption. The marker is reset to its Awake position first,
 * so a chapter with no country point, or with no matching point, leaves it there.
 */
using Custom;
using DI;
using DB;
using DB.Enums;
using DB.Meta;
using UnityEngine;
using TMPro;

public class UIStoryCampaignMapProgress : MonoBehaviour
{
    public TextMeshProUGUI captionText;
    public Transform playerPoint;
    public UIMapCountryPoint[] points;

    private ChapterManager m_chapterManager;
    private Vector3 m_defaultPosition;

    private void Awake()
    {
        m_defaultPosition = playerPoint.transform.localPosition;
        // Points set in the inspector are kept; only a null array is replaced by the children
        // found.
        points = points ?? GetComponentsInChildren<UIMapCountryPoint>();
    }

    public void UpdateState()
    {
        playerPoint.localPosition = m_defaultPosition;

        m_chapterManager = m_chapterManager ?? DependencyInjector.Resolve<ChapterManager>();
        int chapterId = m_chapterManager.GetLastUnlockedChapterId(RaceChainCategory.Story);

        BaseModel model = DependencyInjector.Resolve<BaseModel>();
        var metaChain = model.GetById<RaceChainMetaMivatro>(chapterId);

        UIUtils.SetTextLocTag(captionText, metaChain.name);

        if (metaChain.mapCountryPoint != CountryPointType.None)
        {
            foreach (UIMapCountryPoint point in points)
            {
                if (metaChain.mapCountryPoint == point.pointType)
                {
                    playerPoint.localPosition = point.transform.localPosition;
                    break;
                }
            }
        }
    }
}
