/*
 * Campaign card for one car. Link shows the car's image, name, lock badge and chapter progress,
 * looked up with a campaign id derived from the car id. OnClick opens the race chain for that
 * campaign unless it is locked, and SetTimer shows a countdown.
 */
using Custom;
using DB.Meta;
using PhysicsWrapper;
using TMPro;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.Events;

public class XCampaignCardTemplate : MonoBehaviour
{
    public TextMeshProUGUI carName;

    public CarHardcodedImage carHardcodedImage;
    public GameObject lockBadge;

    public CampaignProgress progress;

    private bool m_locked;
    private PlayerCarMetaMivatro m_car;

    [Header("Timer")]
    public GameObject timer;
    public TextMeshProUGUI timerText;
    /// <summary>
    /// -1 makes the first SetTimer after Link always redraw, unless the estimate itself is -1.
    /// </summary>
    private long m_prevTimerValue = -1;

    public void Link(PlayerCarMetaMivatro car, ChapterManager chapterManager)
    {
        m_prevTimerValue = -1;
        timer.SetActive(false);

        int campaignId = CampaignsIds.X_ID(car.id);
        // The chapter id used here equals the campaign id.
        int chapterId = campaignId;

        m_car = car;
        m_locked = !chapterManager.IsChapterUnlocked(campaignId, chapterId);

        carHardcodedImage.Set(car.id);
        carName.text = car.name;

        lockBadge.SetActive(m_locked);

        int levelsCount, waypointsPassed;
        chapterManager.GetChapterProgress(campaignId, chapterId, out waypointsPassed, out levelsCount);
        progress.SetProgress(waypointsPassed, levelsCount);
    }

    public void OnClick()
    {
        if (!m_locked)
        {
            var owner = GameNotifyManager.instance.CurrentContextOwner();
            // Replaces UIXCampaignsContext with UIXRaceChainContext in the current context owner,
            // then links the new chain to this card's car.
            var chain = owner.SubstitutePush<UIXCampaignsContext, UIXRaceChainContext>();

            chain.LinkToXCampaign(m_car.id);
        }
    }

    public void SetTimer(long estimate)
    {
        if (m_prevTimerValue == estimate)
        {
            return;
        }
        m_prevTimerValue = estimate;

        if (!timer.activeSelf)
        {
            timer.SetActive(true);
        }

        timerText.text = UIUtils.TimeToString(estimate);
    }
}
