/*
 * Shows one chapter (race chain) of a campaign: stage templates, chapter counters, prev/next
 * buttons, a campaign progress bar, rewards and a preview panel. The chapter and campaign ids are
 * static, so every instance shares them and a preload reopens the last chain shown. OnActivate
 * jumps to the last unlocked chapter, and prev/next rebuild through LinkToRaceChain. A new
 * RaceChainAnimationController is built on every link; when it is enabled it animates the stages,
 * and otherwise the view scrolls to the focused stage.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleUI;
using DI;
using Gameplay.Race;
using Custom;
using UI.Templates;
using DB.Meta;
using TMPro;
using DB;
using UI.Helpers;
using UI.Helpers.Wrappers;
using DG.Tweening;
using UI.Templates.Animations;

public class UIRaceChainContext : BaseChainContext, IRaceChainScroller
{
    public UICampaignMapContext compaingMapContext;
    public RacePreviewPanel racePreviewPanel;

    [Header("Race Info")]
    public TextMeshProUGUI raceSetType;

    [Header("Rewards")]
    public RaceChainRewardPanel raceChainReward;

    [Header("Chapters")]
    public TextMeshProUGUI currentChapter;
    public TextMeshProUGUI chaptersTotal;
    public GameObject buttonPrevChapter;
    public GameObject buttonNextChapter;

    [Header("Sounds")]
    public RaceChainAnimationSounds animationSounds;

    [Header("Progress")]
    public Slider survivalProgressBar;

    /// <summary>
    /// Both start at 5000. LinkToRaceChain overwrites them on every link.
    /// </summary>
    private static int s_campaignId = 5000;
    private static int s_raceChainId = 5000;
    private ChapterManager m_chapterManager;
    private RaceChainAnimationController m_chainAnimationController;

    [Header("Scroll To Child")]
    public float scrollDuration = 1f;
    public float scrollChildScale = 1.15f;

    private void Awake()
    {
        m_chapterManager = DependencyInjector.Resolve<ChapterManager>();
    }

    protected override void OnPreload()
    {
        // Preload rebuilds the last chain shown without animation.
        LinkToRaceChain(s_raceChainId, owner, doNotAnimate: true);
    }

    public override void OnActivate()
    {
        base.OnActivate();
        UpdateRaceData();
    }

    public override void OnDeactivate()
    {
        CancelAnimations();
        base.OnDeactivate();
    }

    public override bool IsAnimating()
    {
        return m_chainAnimationController != null && m_chainAnimationController.IsAnimating();
    }

    void CancelAnimations()
    {
        if (m_chainAnimationController != null)
            m_chainAnimationController.Cancel();
    }

    public void UpdateRaceData()
    {
        // A negative campaign id skips the refresh.
        if (s_campaignId >= 0)
        {
            var lastUnlockedChapter = m_chapterManager.GetLastUnlockedChapterId(s_campaignId);
            LinkToRaceChain(lastUnlockedChapter, owner, doNotAnimate: true);
        }
    }

    public void LinkToRaceChain(int raceChainId, ContextOwner contextOwner, int completedStageId = -1, bool doNotAnimate = false)
    {
        // Stored first so that the lookups below and later prev/next calls all use this chapter.
        s_raceChainId = raceChainId;
        m_raceChainTemplates.DisableAllAndMarkAsReusable();

        var model = DependencyInjector.Resolve<BaseModel>();

        var raceChain = model.GetById<RaceChainMetaMivatro>(s_raceChainId);
        s_campaignId = raceChain.campaignId;
        var chaptersTotal = m_chapterManager.GetChaptersCount(s_campaignId);
        var currentChapter = CampaignsIds.ChapterIdToOrderInCampaign(s_raceChainId, model);
        this.currentChapter.text = UIUtils.IntToStringAvoidAlloc(currentChapter);
		this.chaptersTotal.text = UIUtils.IntToStringAvoidAlloc(chaptersTotal);
        // The prev button is hidden on the campaign's first chapter and the next button on its
        // last.
        buttonPrevChapter.SetActive(s_raceChainId != m_chapterManager.GetFirstChapterId(s_campaignId));
        buttonNextChapter.SetActive(s_raceChainId != m_chapterManager.GetLastChapterId(s_campaignId));

        var stageList = StagesAvailability.GetChainStageList(model, s_raceChainId);

        m_chainAnimationController = new RaceChainAnimationController(completedStageId, this);
        if (doNotAnimate)
        {
            m_chainAnimationController.Disable();
        }

        var lastUnlockedChapterOrder = CampaignsIds.ChapterIdToOrderInCampaign(m_chapterManager.GetLastUnlockedChapterId(s_campaignId), model);

        // Progress is the order of the last unlocked chapter over the chapter count, tweened over
        // 0.5 s. For example, order 3 of 10 chapters gives 0.3.
        survivalProgressBar.DOValue((float)lastUnlockedChapterOrder / chaptersTotal, 0.5f, false);
        // A chain counts as completed only when animations are disabled.
        bool isChainCompleted = m_chainAnimationController.enabled == false && m_chapterManager.IsChapterCompleted(s_campaignId, s_raceChainId);
        int indexToFocus = 0;
        for (int i = 0; i < stageList.Count; i++)
        {
            var stageMeta = stageList[i];
            RaceChainTemplate template = GetNextTemplate();
            template.LinkToStageMeta(new StageMetaWrapper(stageMeta), false);

            m_chainAnimationController.AddAnimations(template, animationSounds);

            // Ends as the index of the last unlocked stage, and stays 0 for a completed chain. For
            // example, with stages 0-2 unlocked and 3-4 locked, focus is 2.
            if (isChainCompleted == false && StagesAvailability.IsLocked(stageMeta) == false)
            {
                indexToFocus = i;
            }
        }

        LinkRaceChainInfo(raceChain);

        if (raceChainReward != null)
        {
            // Moved to the last sibling so the reward panel sits after the stage templates.
            raceChainReward.transform.SetAsLastSibling();
            raceChainReward.Link(raceChainId, contextOwner);
        }

        if (racePreviewPanel != null)
        {
            racePreviewPanel.Link(raceChain);
        }

        if (doNotAnimate)
            return;

        if (m_chainAnimationController.enabled)
        {
            m_chainAnimationController.StartAnimations(indexToFocus);
        }
        else
        {
            // Scrolls from the start to the child just before the focused stage. ScrollTo ignores
            // indices of 0 or less, so a focus of 0 or 1 leaves the view at the beginning.
            ScrollTo(indexToFocus - 1, defaultScrollDuration, true);
        }
    }

    public void LinkRaceChainInfo(RaceChainMetaMivatro raceChain)
    {
		if (raceChain != null)
        {
            UIUtils.SetTextFromLocDB(raceName, raceChain.name, false);
            UIUtils.SetTextFromLocDB(raceDescription, raceChain.description, false);
        }
    }

    void ChangeChapter(int chapterId)
    {
        // Prev/next lookups return a negative id when there is no such chapter, and that id is
        // ignored here.
        if (chapterId >= 0)
        {
            CancelAnimations();
            s_raceChainId = chapterId;
            LinkToRaceChain(s_raceChainId, owner);
        }
    }

    public void OnPrevChapter()
    {
        int chapterId = m_chapterManager.GetPrevChapterId(s_campaignId, s_raceChainId);
        ChangeChapter(chapterId);
    }

    public void OnNextChapter()
    {
        int chapterId = m_chapterManager.GetNextChapterId(s_campaignId, s_raceChainId);
        ChangeChapter(chapterId);
    }

    public float defaultScrollDuration {
        get { return scrollDuration; }
    }

    /// <summary>
    /// Returns true only when a scroll to a positive index was started. A reset to the beginning,
    /// when requested, happens either way.
    /// </summary>
    public bool ScrollTo(int index, float duration, bool fromBeginning)
    {
        if (fromBeginning)
            scrollRect.horizontalNormalizedPosition = 0;
        if (index > 0)
        {
            scrollRect.ScrollTo(index, duration, scrollChildScale);
            return true;
        }
        return false;
    }
}
