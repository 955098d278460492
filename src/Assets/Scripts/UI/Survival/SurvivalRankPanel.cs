/*
 * Shows the current survival rank and progress toward the next rank. On each enable it subscribes
 * to progress events, resets the fill to zero and redraws. Progress values are tweened into the
 * fill image over half a second.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SurvivalRankPanel : MonoBehaviour
{
    public LocalizedTextMeshPro rankCurrentText;
    public LocalizedTextMeshPro rankNextText;
    public Image rankProgressImage;
    public GameObject nextRankPanel;

    RankManager m_rankManager;

    void Awake()
    {
        m_rankManager = DI.DependencyInjector.Resolve<RankManager>();
    }

    void OnEnable()
    {
        m_rankManager.NextRankProgressEvent += OnNextRankProgress;

        if (rankProgressImage != null)
        {
            rankProgressImage.DOKill();
            rankProgressImage.fillAmount = 0;
        }

        UpdateRank();
    }

    void OnDisable()
    {
        m_rankManager.NextRankProgressEvent -= OnNextRankProgress;
    }

    void OnNextRankProgress(float value)
    {
        if (rankProgressImage != null)
        {
            // Killing the tween first lets a new value replace an unfinished fill tween.
            rankProgressImage.DOKill();
            rankProgressImage.DOFillAmount(value, 0.5f);
        }
    }

    void UpdateRank()
    {
        rankCurrentText.SetTag(m_rankManager.currentRank.name);

        var maxState = m_rankManager.IsMax();
        UIUtils.SetActive(nextRankPanel, !maxState);

        // At the top rank the next-rank panel is hidden and no progress is shown.
        if (!maxState)
        {
            rankNextText.SetTag(m_rankManager.nextRank.name);

            OnNextRankProgress(m_rankManager.nextRankProgress);
        }
    }
}
