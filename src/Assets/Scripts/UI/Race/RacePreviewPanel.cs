/*
 * Drives the race preview screen. After it is linked to a stage, a campaign id and a car, it
 * compares the car's overall rating with the stage's required rating and records the race in
 * RaceContextData. It then fills the stage, reward and per-campaign panels: booster choice, story
 * text or free-race checkpoints. OnActivate must run before Link, because it injects the
 * navigation manager and finds the fuel button that Link configures. StartRace is passed to the
 * fuel button as its start callback. It either restarts the running race (reload-from-menu mode)
 * or loads the race through the state machine. A static list is kept for the life of the process
 * and records which car and stage pairs have already shown the low-rating warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UI.SmallComponents;
using DB;
using DB.Meta;
using DG.Tweening;
using DI;
using JetBrains.Annotations;
using RacingTerritory.Helpers;
using SaveData;
using TMPro;
using UI;
using UI.Campaign;
using UI.Helpers;
using UI.Helpers.Wrappers;
using UI.Race;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using Utils.Timers;

public class UIRacePreviewPanelContext : BaseContext
{
    [DI.Dependency]
    protected NavigationHistoryManager m_navigationHistoryManager;

    /// <summary>
    /// Resolved in Link. It is needed for the chapter order and the chain stage count in
    /// UpdateStageInfo, and Clear sets it back to null.
    /// </summary>
    protected DB.BaseModel m_model;
    protected DB.Meta.StageType m_stageType;
    [HideInInspector]public DB.Meta.RaceType raceType {
        get;
        protected set;
    }
    protected IRaceMetaWrapper m_stageMeta;
    /// <summary>
    /// The linked wrapper must be a StageMetaWrapper for this cast to succeed. It gives the raw
    /// meta to the target panel and the booster frame.
    /// </summary>
    protected DB.Meta.StageMetaMivatro stageMeta
    {
        get
        {
            var wrapper = (StageMetaWrapper)m_stageMeta;
            return wrapper.meta;
        }
    }
    protected DB.Meta.SmallSerializables.DropReward m_reward;
    protected StageFuelButton m_stageFuelButton;

    /// <summary>
    /// Stays -1 until Link assigns the campaign id.
    /// </summary>
    protected int m_campaignId = -1;
    protected int m_carId;
    protected bool m_isFreeRace;
    /// <summary>
    /// Only LinkRestart sets this. When true, both the fuel click and StartRace take the restart
    /// path instead of loading a fresh race.
    /// </summary>
    private bool m_reloadFromMenuMode;

    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get { return BackButtonDisplayMode.Show; }
    }

    public override bool shouldPauseMainRender
    {
        get { return true; }
    }

    #region VisualElements

    [Header("Stage Info")]
    public StageTypeDetails stageTypeCaption;

    [Header("Rewards")]
    public DropRewardPanel rewardPanel;
    public TextMeshProUGUI rewardTitleText;

    [Header("Target")]
    public RaceTargetPreviewPanel raceTargetPreviewPanel;

    [Header("Rating")]
    public TextMeshProUGUI rating;
    public UnifiedDifficultyImage difficultyStar;
    public TextMeshProUGUI difficultyName;
    public CarAndStageRatingComparisionView ratingComparision;

    [Header("Boosters")]
    public BoostersChoiceFrame boostersFrame;

    [Header("Story Text")]
    public TextMeshProUGUI storyText;

    [Header("Free Race - Checkpoints")]
    public UICheckPointsPanel checkPointsPanel;

    [Header("Stage Info")]
    public RacePreviewPanel racePreviewPanel;
    public StageTypeImage stageTypeImage;
    public TextMeshProUGUI stageChapter;
    public LocalizedTextMeshPro campaignText;

    [Header("Other")]
    public TextMeshProUGUI raceNumberText;
    
    [Header("Random Race")]
    public RandomRaceSectionInfo randomRaceSectionInfo;

    #endregion

    // call this instead of Link(), if part of the mode "reload from the main menu"
    public void LinkRestart(IRaceMetaWrapper stage, int campaignId, bool reloadFromMenuMode)
    {
        int carId = DynamicModels.CarSelection.raceSelectedCarId;
        Link(stage, campaignId, carId);
        m_reloadFromMenuMode = reloadFromMenuMode;
        var top = owner.Push<UITopGarageRowContext>();
        top.SetRestartMode();
    }

    /// <summary>
    /// Stores the ids and resolves the difficulty from the car's overall rating against the stage's
    /// required rating. It may show the low-rating modal and remembers the race. Finally it hides
    /// the comparison view, so EnableRatingComparision must be called after Link to show it.
    /// </summary>
    public void Link(IRaceMetaWrapper stage, int campaignId, int carId)
    {
        m_campaignId = campaignId;
        m_carId = carId;

        // Written to the global car selection, so LinkRestart and other screens read the same car.
        DynamicModels.CarSelection.raceSelectedCarId = carId;

        m_model = DependencyInjector.Resolve<BaseModel>();
        m_stageMeta = stage;
        m_stageType = m_stageMeta.stageType;
        raceType = m_stageMeta.raceType;

        m_isFreeRace = CampaignsIds.IsFreeRace(m_campaignId);
        // overrideOnClick sends clicks through OnClickFuelStartButton, which adds the race-attempt
        // check when in reload mode.
        m_stageFuelButton.Set(m_campaignId, m_stageMeta.raceType, StartRace, owner);
        m_stageFuelButton.overrideOnClick = OnClickFuelStartButton;

        int carRating = DependencyInjector.Resolve<UpgradeService>().GetOveralCarRating(carId);
        DB.Meta.StageDifficultyMeta stageDifficulty = DB.Meta.StageDifficultyMetaExt.GetDifficulty(carRating, stage.requiredRating);

        // SetupRaceRatingAndDifficulty reads raceType, m_carId and m_stageMeta, so it must come
        // after they are assigned above.
        SetupRaceRatingAndDifficulty(stageDifficulty, carRating, stage.requiredRating);
        RememberRace();

        ratingComparision.gameObject.SetActive(false);
        UpdateAll();
    }

    public void EnableRatingComparision(int carId, int stageRating)
    {
        // Turned off by every Link call, so call this only after linking.
        ratingComparision.gameObject.SetActive(true);
        ratingComparision.Link(carId, stageRating);
    }

    public override void OnActivate()
    {
        base.OnActivate();

        DependencyInjector.MakeDependenciesInjected(this);

        // Paired with the unsubscription in OnDeactivate; otherwise a deactivated panel would
        // still react to back presses.
        m_navigationHistoryManager.PreBackEvent += OnCancel;

        m_stageFuelButton = GetComponentInChildren<StageFuelButton>();
        if (m_stageFuelButton == null)
        {
            Trace.LogError("stageFuelButton is null", gameObject);
        }
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();
        m_navigationHistoryManager.PreBackEvent -= OnCancel;
    }

    public override void Preload()
    {
        base.Preload();
        // Preloads the top row that LinkRestart pushes.
        owner.Preload<UITopGarageRowContext>();
    }

    /// <summary>
    /// Drops the cached model, reward and stage; after this RememberRace does nothing.
    /// </summary>
    public void Clear()
    {
        m_model = null;
        m_reward = null;
        m_stageMeta = null;
    }

    #region Logic

    /// <summary>
    /// Static, so it is shared by every instance. There is one entry per car id, and each entry
    /// keeps the stage ids that have already triggered the warning.
    /// </summary>
    static readonly List<CarAndStages> s_lowRatingCarAndStages = new List<CarAndStages>();
    class CarAndStages
    {
        public int carId;
        private readonly List<int> stageIds = new List<int>();

        /// <summary>
        /// Returns true only the first time an id is added. For example, adding 5 returns true, and
        /// adding 5 again returns false.
        /// </summary>
        public bool TryAddStage(int stageId)
        {
            if (!stageIds.Contains(stageId))
            {
                stageIds.Add(stageId);
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Runs before back navigation. The boosters are returned only outside story campaigns.
    /// </summary>
    public void OnCancel()
    {
        var currentLastContext = owner.GetTopContextItem(false);

        //rollback from double push if high level mode unlocked
        if (currentLastContext is UITopGarageRowContext)
        {
            // Back is delayed one frame so that the current back step completes before the second
            // pop.
            StartCoroutine(CoroutineUtilities.CallOnNextFrame(Back));
        } //rollback autoselected boosters after push
        else if (currentLastContext is UIRacePreviewPanelContext &&
                 !CampaignsIds.IsStoryCampaign(m_campaignId))
            boostersFrame.ReturnAllSelectedBoosters();
    }

    private void OnClickFuelStartButton()
    {
        // In reload mode the race-attempt check runs first and is given the fuel spend as its
        // action.
        if (m_reloadFromMenuMode)
            UI.Helpers.RaceExitHelper.CheckRaceAttemptsAndExecute(this.owner, m_stageFuelButton.SpendFuelAndTryStart);
        else
            m_stageFuelButton.SpendFuelAndTryStart();
    }

    private void StartRace()
    {
        // The restart path notifies the tutorial FSM, then forces the race manager into
        // RaceRestartState. It returns without Clear, so the panel keeps its data.
        if (m_reloadFromMenuMode)
        {
           
            Tutors.TutorialHelper.GetFSM().ProcessRaceRestart(owner);
            
            RaceManagerExtensioins.ForceExitAndChangeState<RaceRestartState>(RaceGameCtx.instance.raceManager);
            return;
        }

        // Recorded again just before loading, so RaceContextData names this stage at load time.
        RememberRace();

        // The idea of this asymmetry is that usual RaceResultsAndLoot window is not compatible with automatic race reload.
        // So, if you're in RaceResultsAndLoot, we mark RaceReloadState because we have to unload RaceResultsAndLoot as well.
        if (States.current is RaceResultState)
            States.Change<RaceReloadState>();
        else
            States.State<LoadRaceState>().LoadRace();

        Clear();
    }

    #endregion

    #region Update

    /// <summary>
    /// UpdateRewardInfo builds m_reward, and UpdateBasicInfo depends on the free-race and story
    /// flags set in Link.
    /// </summary>
    protected void UpdateAll()
    {
        UpdateStageInfo();
        UpdateRewardInfo();
        UpdateBasicInfo();
    }

    protected void UpdateStageInfo()
    {
        if (raceTargetPreviewPanel != null)
        {
            raceTargetPreviewPanel.gameObject.SetActive(!m_isFreeRace);
            raceTargetPreviewPanel.Link(stageMeta, 1, m_carId, raceType);
        }

        if (stageTypeCaption != null)
        {
            stageTypeCaption.SetActive(!m_isFreeRace);
            stageTypeCaption.SetByStageType(m_stageType);
        }

        if (m_stageFuelButton != null)
        {
            m_stageFuelButton.Set(m_campaignId, raceType, StartRace, owner);
        }

        if (campaignText != null)
        {
            campaignText.SetTag(CampaignsIds.GetTag(m_campaignId));
        }

        if (stageTypeImage != null)
        {
            stageTypeImage.SetImageByStageType(m_stageType);
        }

        if (racePreviewPanel != null)
        {
            racePreviewPanel.Link(m_stageMeta.raceChainId);
        }

        // The chapter label and race number appear only in classic campaigns.
        var isClassicCampaign = CampaignsIds.IsClassicCampaign(m_campaignId);

        UIUtils.SetActive(stageChapter, isClassicCampaign);
        UIUtils.SetActive(raceNumberText, isClassicCampaign);

        // Hidden first, then shown only for random campaigns that are not classic.
        UIUtils.SetActive(randomRaceSectionInfo, false);
        
        if (!isClassicCampaign && CampaignsIds.IsRandomCampaign(m_campaignId))
        {
            UIUtils.SetActive(randomRaceSectionInfo, true);
            randomRaceSectionInfo.LinkToCurrentSection(true);
        }
        
        if (isClassicCampaign)
        {
            var chapterOrder = CampaignsIds.ChapterIdToOrderInCampaign(m_stageMeta.raceChainId, m_model);
            UIUtils.SetChapterName(stageChapter, chapterOrder);

            // For example, orderInView 2 in a chain of 5 stages shows the #ui_raceOf text followed
            // by 2/5.
            var raceChainStagesCount = StagesAvailability.GetChainStageList(m_model, m_stageMeta.raceChainId).Count;
            UIUtils.SetText(raceNumberText,
                string.Format("{0} {1}/{2}", LocDB.Get("#ui_raceOf"), m_stageMeta.orderInView, raceChainStagesCount),
                logWarning: false);
        }
    }

    /// <summary>
    /// The reward shown is the win reward. A special VIP reward's score takes precedence;
    /// UpdateRewardValues has already dropped that reward if it cannot be granted next.
    /// </summary>
    protected void UpdateRewardInfo()
    {
        UpdateRewardValues();

        if (rewardPanel != null)
        {
            int vipScore = m_reward.specialRaceVIPReward != null
                ? m_reward.specialRaceVIPReward.vipScore
                : m_reward.vipScore;

            rewardPanel.Link(owner, m_reward.actualCoins, m_reward.actualGold, m_reward.actualExperience,
                m_reward.GetInventoryItems(isPreview: true), vipScore);
        }
    }

    /// <summary>
    /// Story campaigns get story text, free races get checkpoints, and all others get boosters. The
    /// branch order gives story text precedence over checkpoints.
    /// </summary>
    protected void UpdateBasicInfo()
    {
        var isStoryCampaign = CampaignsIds.IsStoryCampaign(m_campaignId);

        UIUtils.SetTextFromLocDB(rewardTitleText,
            m_isFreeRace ? "#ui_reward_next" : "#ui_reward", logWarning: true);
        UIUtils.SetActive(boostersFrame, !isStoryCampaign && !m_isFreeRace);
        UIUtils.SetActive(storyText, isStoryCampaign);
        UIUtils.SetActive(checkPointsPanel, m_isFreeRace);

        if (isStoryCampaign)
        {
            // For example, chain 3, stage 2 looks up #common_stage_description_CH3_2.
            var locKey = string.Format("#common_stage_description_CH{0}_{1}", m_stageMeta.raceChainId,
                m_stageMeta.orderInView);
            UIUtils.SetText(storyText, LocDB.Get(locKey), logWarning: true);
        }
        else if (m_isFreeRace)
            checkPointsPanel.Link(m_stageMeta.orderInView);
        else
            boostersFrame.LinkBoostersInfo(owner, stageMeta);
    }

    #endregion

    #region Rewards

    /// <summary>
    /// isFreezedReward stays true except for the four listed race types. For those it is true only
    /// while the stage has no successful tries. A free race first tries the next free-race reward
    /// for the last stage's order. Any race falls back to the generic win reward if that reward is
    /// null.
    /// </summary>
    protected void UpdateRewardValues()
    {
        m_reward = null;
        bool isFreezedReward = true;

        if (raceType == DB.Meta.RaceType.MainCampaign || raceType == DB.Meta.RaceType.FreeRace ||
            raceType == DB.Meta.RaceType.MonoRace || raceType == DB.Meta.RaceType.RandomRace)
        {
            var saveDataProxy = DI.DependencyInjector.Resolve<SaveDataProxy>();
            var stageStatisticsSaveData = saveDataProxy.Get<StageStatisticsSaveData>();

            isFreezedReward = (stageStatisticsSaveData.GetNumberOfSuccessfullTries(m_stageMeta.id) == 0);
        }

        if (raceType == DB.Meta.RaceType.FreeRace)
        {
            m_reward = RewardManager.GetFreeRaceNextRewardOrNull(RaceContextData.lastStage.order);
        }

        if (m_reward == null)
        {
            m_reward = RewardManager.GetRewardByResult(isWin: true, raceType: raceType, isFirstSuccessfulTry: isFreezedReward, campaignId: m_campaignId);
        }

        // A special VIP reward that cannot be granted next is removed so that the preview does not
        // promise it.
        if (m_reward.specialRaceVIPReward != null && !m_reward.specialRaceVIPReward.IsCanBeGrantedNext())
        {
            m_reward.specialRaceVIPReward = null;
        }
    }

    #endregion

    #region Rating

    /// <summary>
    /// For race types that ignore rating, only the difficulty star is hidden. Otherwise the text
    /// shows car/stage, for example 120/150.
    /// </summary>
    protected void SetupRaceRatingAndDifficulty(DB.Meta.StageDifficultyMeta stageDifficulty, int carRating, int stageRating)
    {
        if (RatingUtility.IsRatingIgnoredForRaceType(this.raceType))
        {
            UIUtils.SetActive(difficultyStar, false);
        }
        else
        {
            UIUtils.SetText(rating, string.Format("{0}/{1}", carRating, stageRating), logWarning: false);

            if (difficultyStar != null)
            {
                difficultyStar.gameObject.SetActive(true);
                difficultyStar.SetImageByDifficulty(stageDifficulty);
            }

            if (difficultyName != null)
            {
                difficultyName.text = stageDifficulty.GetLocDifficulty();
                difficultyName.color = stageDifficulty.color;
            }

            // With 120/150 and a minimum difference of 20, the gap of 30 triggers the warning. It
            // is shown once per car and stage pair for the life of the process.
            if (stageRating - carRating >= DB.Globals.GlobalParams.instance.rating.minHelpStageDifference)
            {
                CarAndStages carAndStage = s_lowRatingCarAndStages.Find(target => target.carId == m_carId);
                if (carAndStage == null)
                {
                    carAndStage = new CarAndStages {carId = m_carId};
                    s_lowRatingCarAndStages.Add(carAndStage);
                }

                if (carAndStage.TryAddStage(m_stageMeta.id))
                {
                    UIModalWindowContext.Show(owner, "#help_rating_low_title", "#help_rating_low_message", "#ui_ok").HideCrossCloseButton();
                }
            }
        }
    }

    //on "?" button
    public void OnHelpRating()
    {
        // No help is shown for race types whose rating is ignored.
        if (!RatingUtility.IsRatingIgnoredForRaceType(this.raceType))
        {
            UIModalWindowContext.Show(owner, "#help_rating_title", "#help_rating_message", "#ui_ok").HideCrossCloseButton();
        }
    }
    #endregion

    #region Identify Race

    protected void RememberRace()
    {
        // Skipped when no stage is linked, for example after Clear.
        if (m_stageMeta != null)
        {
            RaceContextData.RememberRace(m_stageMeta, m_campaignId);
        }
    }

    #endregion
}
