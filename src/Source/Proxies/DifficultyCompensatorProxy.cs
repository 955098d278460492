/*
 * Connects a difficulty compensator to race lifecycle events and saved data. Awake injects
 * dependencies, builds the compensator and loads its coefficients. While the component is enabled,
 * it logs the compensator state at race start and, at race end, records a win, restart or fail
 * from the race summary and then saves the coefficients. Compensation applies only to campaign
 * races whose stage type has a coefficient and whose race chain matches the last unlocked campaign
 * chapter; otherwise the stage's own values are returned unchanged.
 */
using UnityEngine;

using DB.Meta;
using DI;
using GlobalEventSystem;
using SaveData;
using Utils.CustomEvents;

public class DifficultyCompensatorProxy: MonoBehaviour
{
    [Dependency]
    protected DB.BaseModel m_model;

    [Dependency]
    protected Custom.ChapterManager m_chapterManager;

    [Dependency]
    protected SaveDataProxy m_saveDataProxy;

    /// <summary>
    /// The campaign id passed to the chapter manager when looking up the last unlocked chapter.
    /// </summary>
    const int CAMPAIGN_ID = 5000;

    public DifficultyCompensator compensator { get; private set;}
    /// <summary>
    /// Resolved from the save data proxy on each access.
    /// </summary>
    DifficultyCompensatorSaveData saveData => m_saveDataProxy.Get<DifficultyCompensatorSaveData>();

    void Awake()
    {
        DependencyInjector.MakeDependenciesInjected(this);
        compensator = new DifficultyCompensator(m_model);

        saveData.LoadCoeffs(compensator.coeffs);
    }

    void OnEnable()
    {
        GlobalEventSystem<RaceStartedEvent>.EventHappened += OnRaceStarted;
        GlobalEventSystem<RaceEndedEvent>.EventHappened += OnRaceEnded;
    }

    void OnDisable()
    {
        GlobalEventSystem<RaceStartedEvent>.EventHappened -= OnRaceStarted;
        GlobalEventSystem<RaceEndedEvent>.EventHappened -= OnRaceEnded;
    }

    void OnRaceStarted(RaceStartedEvent e)
    {
        var stageMeta = RaceContextData.lastStage;

        if (IsCompensatorAvailable(stageMeta))
            compensator.LogState(stageMeta.stageType);
    }

    void OnRaceEnded(RaceEndedEvent e)
    {
        var stageMeta = RaceContextData.lastStage;

        if (IsCompensatorAvailable(stageMeta))
        {
            var raceSummary = DynamicModels.Data.RaceSummary.current;

            // Success is checked first, so a forced exit counts as a restart only when the race
            // was not completed successfully.
            if (raceSummary.isCompletionSuccessful)
            {
                SendWinStateToAnalytics(stageMeta.stageType);
                compensator.Win(stageMeta.stageType);
            }
            else if (raceSummary.forceExit)
                compensator.Restart(stageMeta.stageType);
            else
                compensator.Fail(stageMeta.stageType);

            Save();
        }
    }

    public void Save()
    {
        saveData.SaveCoeffs(compensator.coeffs);
    }

    bool IsCompensatorAvailable(StageMetaMivatro stageMeta)
    {
        // Uses the race type recorded for the last race.
        return IsCompensatorAvailable(RaceContextData.lastRaceType, stageMeta);
    }

    bool IsCompensatorAvailable(RaceType raceType, StageMetaMivatro stageMeta)
    {
        if (stageMeta == null)
            return false;

        // if the difficulty compensator is disabled
        if (DifficultyCompensator.settings.enabled == false)
            return false;

        return raceType == RaceType.Campaign
            && compensator.HasCoeffFor(stageMeta.stageType)
            && m_chapterManager.GetLastUnlockedChapterId(CAMPAIGN_ID) == stageMeta.raceChainId;
    }

    public float CompensateAICopyRatio(RaceType raceType, StageMetaMivatro stageMeta)
    {
        if (IsCompensatorAvailable(raceType, stageMeta))
            return compensator.CompensateAICopyRatio(stageMeta.stageType, stageMeta.aiCopyRatio);

        // When compensation does not apply, the stage's own AI copy ratio is returned unchanged.
        return stageMeta.aiCopyRatio;
    }

    public float CompensateRaceTime(RaceType raceType, StageMetaMivatro stageMeta)
    {
        if (IsCompensatorAvailable(raceType, stageMeta))
            return compensator.CompensateRaceTime(stageMeta.stageType);

        // Returns 0 when compensation does not apply.
        return 0f;
    }

    void SendWinStateToAnalytics(StageType stageType)
    {
        var winState = compensator.GetCoeffState(stageType);
        DependencyInjector.Resolve<PelvaLixAnalyticsEventHandler>().SendDifficultyCompensatorWinState(stageType, winState);
    }
}
