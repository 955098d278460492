/*
 * Picks story hints from the meta database and queues them as game notifications when game events
 * match a hint's open condition. Awake subscribes to race, garage, stage-selection and server-data
 * events, plus the upgrade service and a new-upgrade detector; OnDestroy removes the same
 * subscriptions. Every trigger goes through ForEachOpenedHint. It filters hints by condition type,
 * skips those already fired since the last race start and rolls each hint's chance. A per-trigger
 * callback then decides from the hint's two condition values whether to queue it. Race starts
 * clear the once-between-races list, and failed campaign races are counted to fire fail-sequence
 * hints.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameStoryManager : MonoBehaviour
{
    /// <summary>
    /// Name of the dialog hint queued once for players who already own a car, looked up among
    /// enabled hints.
    /// </summary>
    private const string OLD_PLAYERS_DIALOG = "StartDialogForOldPlayers";

    DB.BaseModel m_model;

    UpgradeService m_upgradeService;

    StageFailsHistory m_stageFailsHistory;

    NewUpgradesDetector m_newUpgradesDetector;

    /// <summary>
    /// Names of once-between-races hints that have already passed their chance roll. OnRaceStarted
    /// clears it, and ForEachOpenedHint checks and fills it.
    /// </summary>
    List<string> m_onceBetweenRaces;

    private void Awake()
    {
        m_onceBetweenRaces = new List<string>();

        m_model = DI.DependencyInjector.Resolve<DB.BaseModel>();
        m_upgradeService = DI.DependencyInjector.Resolve<UpgradeService>();
        // Ticked only from Update while the world map or garage screen is current. Its
        // NewUpgradesAvailableEvent feeds OnNewUpgradesAvailable.
        m_newUpgradesDetector = new NewUpgradesDetector(1.1f, true);

        // Counts failed campaign races. It is reset on a win or after a fail-sequence hint fires.
        m_stageFailsHistory = new StageFailsHistory();

        m_upgradeService.UpgradeProcessedEvent += OnUpgradeProcessed;
        m_newUpgradesDetector.NewUpgradesAvailableEvent += OnNewUpgradesAvailable;

        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.RaceStartedEvent>.EventHappened += OnRaceStarted;
        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.GarageEnteredEvent>.EventHappened += OnGarageEntered;
        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.StageSelectedEvent>.EventHappened += OnStageSelected;
        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent>.EventHappened += OnNewDataFromServer;
    }

    void Start()
    {
        // The car check runs once at startup and again on garage entry and after server data is
        // applied.
        CheckPlayerCars();
    }

    void OnDestroy()
    {
        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.RaceStartedEvent>.EventHappened -= OnRaceStarted;
        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.GarageEnteredEvent>.EventHappened -= OnGarageEntered;
        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.StageSelectedEvent>.EventHappened -= OnStageSelected;
        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnNewDataFromServer;

        m_upgradeService.UpgradeProcessedEvent -= OnUpgradeProcessed;
        m_newUpgradesDetector.NewUpgradesAvailableEvent -= OnNewUpgradesAvailable;

    }

    void OnNewDataFromServer(Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent eventData)
    {
        CheckPlayerCars();
    }

    void CheckDialogForOldPlayers()
    {
        // The flag is set right after the dialog is queued, so the dialog is queued at most once
        // per save. If no enabled hint has that name, the flag stays unset and later checks try
        // again.
        var shownForOldPlayers = Tutors.TutorialHelper.GetSaveData().shownForOldPlayers;
        if (!shownForOldPlayers)
        {
            var dialogForOldPlayers = QueryAllStoryHints().Find(item => { return item.name == OLD_PLAYERS_DIALOG; });

            if (dialogForOldPlayers != null)
            {
                AddGameEvent(dialogForOldPlayers);
                Tutors.TutorialHelper.GetSaveData().SetShowForOldPlayers();
            }
        }
    }

    void Update()
    {
        // The detector only advances while the world map or garage GUI state is current.
        if (States.IsCurrent<WorldMapState, GarageGUIState>()) {
            m_newUpgradesDetector.Update(Time.deltaTime);
        }
    }

    void CheckPlayerCars()
    {
        // With no purchased cars, every opened first-garage-entry hint is queued. With cars, the
        // old-players dialog check is deferred by one frame through a coroutine on this component.
        if (GetPlayerCarsCount() <= 0)
        {
            // Игроки, которые начинают играть, когда больше нет возможности заработать тачку, пропускают стартовый диалог про переход в гараж
            Tutors.TutorialHelper.GetSaveData().SetShowForOldPlayers();

            ForEachOpenedHint(DB.Enums.GameStoryHintOpenConditionType.FirstEnterToGarage, (hint, val1, val2) =>
            {
                AddGameEvent(hint);
                return true;
            });
        }
        else
        {
            StartCoroutine(Utils.Timers.CoroutineUtilities.CallOnNextFrame(CheckDialogForOldPlayers));
        }
    }

    void OnRaceStarted(Utils.CustomEvents.RaceStartedEvent ev)
    {
        // Starting a race makes once-between-races hints eligible again.
        m_onceBetweenRaces.Clear();
    }

    void OnGarageEntered(Utils.CustomEvents.GarageEnteredEvent ev)
    {
        CheckPlayerCars();
    }

    void OnStageSelected(Utils.CustomEvents.StageSelectedEvent ev)
    {
        ForEachOpenedHint(DB.Enums.GameStoryHintOpenConditionType.StageSelected, (hint, val1, val2) =>
        {
            // The hint's value1 holds the stage id; a parse result below zero never matches.
            int stageId = StageUtils.ParseStageId(val1);
            if(stageId >= 0 && stageId == ev.stageMeta.id)
            {
                AddGameEvent(hint);
                return true;
            }
            return false;
        });
    }

    void OnUpgradeProcessed(int carId, DB.Meta.UpgradeName type, int level)
    {
        ForEachOpenedHint(DB.Enums.GameStoryHintOpenConditionType.UpgradeCompleted, (hint, val1, val2) =>
        {
            AddGameEvent(hint);
            return true;
        });
    }

    public void OnNewUpgradesAvailable(List<HashedUpgrade> newUpgrades, int newUpgradesCount)
    {
        ForEachOpenedHint(DB.Enums.GameStoryHintOpenConditionType.NewUpgradeAvailable, (hint, val1, val2) =>
        {
            AddGameEvent(hint);
            return true;
        });
    }

    public List<DB.Meta.GameStoryHintMeta> QueryAllStoryHints()
    {
        return m_model.QueryAll<DB.Meta.GameStoryHintMeta>().FindAll(hint => !hint.disable);
    }

    /// <summary>
    /// Compares the best overall rating among the available cars with the race's required rating.
    /// When the best rating is at or below it, a low-rating hint fires if its value1 threshold is
    /// at most the shortfall. For example, a required 500 and a best of 470 give 30, so a threshold
    /// of 20 fires and one of 50 does not. An empty car list leaves the best at -1, and nothing
    /// fires.
    /// </summary>
    public void ProcessRaceCarSelection(UI.Helpers.Wrappers.IRaceMetaWrapper raceMeta, List<DB.Meta.PlayerCarMetaMivatro> availableCars)
    {
        int reqRating = raceMeta.requiredRating;
        int maxRatingCar = -1;

        for (int i = 0; i < availableCars.Count; i++)
        {
            int rating = m_upgradeService.GetOveralCarRating(availableCars[i].id);
            if (maxRatingCar < rating)
            {
                maxRatingCar = rating;
            }
        }

        if (maxRatingCar >= 0 && maxRatingCar <= reqRating)
        {
            int ratingDelta = reqRating - maxRatingCar;
            ForEachOpenedHint(DB.Enums.GameStoryHintOpenConditionType.LowCarsRating, (hint, val1, val2) =>
            {
                int threshold;

                if (int.TryParse(val1, out threshold) && threshold <= ratingDelta)
                {
                    AddGameEvent(hint);
                    return true;
                }

                return false;
            });
        }
    }

    /// <summary>
    /// Queues hints whose value1 parses to the given chapter id; values that do not parse never
    /// match.
    /// </summary>
    public void ProcessNewChapterOpened(int completedChapterId)
    {
        ForEachOpenedHint(DB.Enums.GameStoryHintOpenConditionType.NewChapterOpened, (hint, val1, val2) =>
        {
            int chapterId;

            if (int.TryParse(val1, out chapterId) && chapterId == completedChapterId)
            {
                AddGameEvent(hint);
                return true;
            }

            return false;
        });
    }

    /// <summary>
    /// On a win, the fail count is cleared, and race-completed hints naming this stage in value1
    /// are queued only while at most one successful try is recorded. On a loss, a fail is added and
    /// fail-sequence hints bound to this stage through value2 are tried first. Hints with no stage
    /// in value2 are tried only if none of those fired. Value1 is the fail count required: with 3
    /// fails, a threshold of 3 fires and 4 does not. Any firing resets the fail count.
    /// </summary>
    public void ProcessCampaignRaceFinished(DB.Meta.StageMetaMivatro stage, bool isWin)
    {
        if (isWin)
        {
            m_stageFailsHistory.Reset();

            // Если раса выиграна еще раз, игнорим это событие
            if (Statistics.GetNumberOfStageSuccessfullTries(stage.id) > 1)
            {
                return;
            }

            ForEachOpenedHint(DB.Enums.GameStoryHintOpenConditionType.CompaignRaceCompleted, (hint, val1, val2) =>
            {
                int stageId = StageUtils.ParseStageId(val1);
                if (stageId >= 0 && stageId == stage.id)
                {
                    AddGameEvent(hint);
                    return true;
                }
                return false;
            });
        }
        else
        {
            int numFails = m_stageFailsHistory.AddFail(stage);

            bool reset = false;

            ForEachOpenedHint(DB.Enums.GameStoryHintOpenConditionType.FailsSequence, (hint, val1, val2) =>
            {
                int threshold;

                int stageId = StageUtils.ParseStageId(val2);
                if (stageId >= 0)
                {
                    if (int.TryParse(val1, out threshold) && numFails >= threshold && stageId == stage.id)
                    {
                        reset = true;
                        AddGameEvent(hint);
                    }
                }

                // Returns the shared reset flag, so after one hint fires every later callback in
                // this pass also reports true, and an exclusive hint then stops the loop.
                return reset;
            });

            if (!reset)
            {
                ForEachOpenedHint(DB.Enums.GameStoryHintOpenConditionType.FailsSequence, (hint, val1, val2) =>
                {
                    int threshold;

                    int stageId = StageUtils.ParseStageId(val2);
                    if (stageId < 0)
                    {
                        if (int.TryParse(val1, out threshold) && numFails >= threshold)
                        {
                            reset = true;
                            AddGameEvent(hint);
                        }
                    }

                    return reset;
                });
            }

            if (reset)
            {
                m_stageFailsHistory.Reset();
            }
        }
    }

    /// <summary>
    /// Hints are visited in the order QueryAllStoryHints returns them. The loop stops after the
    /// callback returns true for an exclusive hint.
    /// </summary>
    void ForEachOpenedHint(DB.Enums.GameStoryHintOpenConditionType openConditionType, Func<DB.Meta.GameStoryHintMeta, string, string, bool> action)
    {
        var storyHints = QueryAllStoryHints();
        for (int i = 0; i < storyHints.Count; i++)
        {
            var hint = storyHints[i];

            if (hint.openCondition.conditionType == openConditionType && !m_onceBetweenRaces.Contains(hint.name))
            {
                // Random.value lies in [0, 1] and must fall below the hint's chance. A chance of
                // 0.25 passes about a quarter of the time.
                float ch = UnityEngine.Random.value;

                if (ch < hint.openCondition.chance)
                {
                    // Recorded before the callback runs, so a once-between-races hint is blocked
                    // until the next race start even if its callback declines it.
                    if (hint.onceBetweenRaces)
                    {
                        m_onceBetweenRaces.Add(hint.name);
                    }

                    if (action != null)
                    {
                        var ended = action(hint, hint.openCondition.conditionValue1, hint.openCondition.conditionValue2);

                        if (ended && hint.exclusive)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Skips the chance roll and the once-between-races list. Nothing is queued when no enabled
    /// hint carries the tag.
    /// </summary>
    public void AddStoryHintByTag(string tagName)
    {
        var ev = CreateGameStoryHint(tagName);
        if (ev != null)
        {
            GameNotifyManager.instance.AddGameEvent(ev);
        }
    }

    // Этот метод будет дать строку tag, найдет все возможные GameStoryHintMeta по тег-ам
    // и вернет первый из найденных или null если ничего не найдет
    GameEvent_GameStoryHint CreateGameStoryHint(string tagName)
    {
        if (!tagName.IsNullOrEmtpy())
        {
            var storyHints = QueryAllStoryHints();
            var foundedStoryHints = storyHints.Find((item) =>
            {
                return item.tag == tagName;
            });

            if (foundedStoryHints != null)
            {
                var ev = new GameEvent_GameStoryHint();
                ev.Init(foundedStoryHints);
                return ev;
            }

            return null;
        }

        return null;
    }

    /// <summary>
    /// Wraps the hint in a new GameEvent_GameStoryHint and passes it to GameNotifyManager.
    /// </summary>
    static void AddGameEvent(DB.Meta.GameStoryHintMeta hint)
    {
        var ev = new GameEvent_GameStoryHint();
        ev.Init(hint);
        GameNotifyManager.instance.AddGameEvent(ev);
    }

    /// <summary>
    /// Reads the purchased-car count from the player cars save data; CheckPlayerCars treats zero or
    /// less as having no cars.
    /// </summary>
    static int GetPlayerCarsCount()
    {
        SaveData.SaveDataProxy saveDataProxy = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>();
        SaveData.PlayerCarsSaveData playerCarsSaveData = saveDataProxy.Get<SaveData.PlayerCarsSaveData>();
        return playerCarsSaveData.GetNumberOfPurchasedCars();
    }
}
