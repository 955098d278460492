/*
 * A queued notify event that plays one story hint: its dialog items, then its actions, then a UI
 * highlight, after which it reports itself done. Init copies the meta's dialog list and adjusts
 * the appear mode. StartShow moves the app to the target state when needed, and once that state's
 * view is ready, ShowNextDialogItem pops one item per frame, showing either a monologue or a
 * reward screen whose callbacks lead to the next item. When the list runs out, a coroutine runs
 * the actions in order, waiting for any state change they cause, then applies the highlight and
 * marks the event done, at once or when an active tutor fade closes. Only unfinished hints with a
 * soft-grant action are saved, by meta id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DB.Enums;
using DB.Meta;
using DB.Meta.SmallSerializables;
using SaveData;
using Tutors;
using Command;
using UI.Context;
using UnityEngine;
using Utils.CustomEvents;
using Utils.Timers;
using SimpleDI = DI.DependencyInjector;


public class GameEvent_GameStoryHint : GameNotifyEvent
{
    public GameEvent_GameStoryHint()
    {
    }


    /// <summary>
    /// Set only by SetDone; once true, IsShowDone reports it and GetSaveData stops saving the
    /// event.
    /// </summary>
    private bool     m_isDone;

    /// <summary>
    /// Kept so that Release and the next dialog step can stop coroutines still pending.
    /// </summary>
    private Coroutine m_dialogCoroutine;
    private Coroutine m_highlightCoroutine;

    private GameStoryHintMeta m_hintMeta;
    private List<GameStoryDialogItem> m_dialog;
    private GameStoryDialogItem m_currentDialogItem;
    /// <summary>
    /// Setup deferred by ChangeOrSetupState until the new state's view is ready; it runs once and
    /// is cleared.
    /// </summary>
    private System.Action m_stateSetupAction;


    /// <summary>
    /// Appended to an item's loc keys to find alternative text for a car the player already owns.
    /// </summary>
    private const string CAR_OWNED_POSTFIX = "_car_owned";


    /// <summary>
    /// Also reached from RestoreFromData. InnerInit runs before FixAppearMode, so it sees
    /// targetPlace as it was in the meta.
    /// </summary>
    public void Init(GameStoryHintMeta hintMeta)
    {
        m_isDone = false;
        m_hintMeta = hintMeta;

        // Always copy m_dialog, because after different game events dialog may be changed
        m_dialog = m_hintMeta.dialog.ShallowCopy();


        // Useful method, can do things depending on m_hintMeta's fields
        InnerInit();

        FixAppearMode();
    }


    /// <summary>
    /// Writes to the meta's own fields: RaceResults moves from targetPlace into
    /// openCondition.place, and targetPlace becomes None.
    /// </summary>
    private void FixAppearMode()
    {
        // If appears passively - fix it to in-place appearance
        if (m_hintMeta.targetPlace == GameStoryHintAppearPlace.RaceResults)
        {
            m_hintMeta.openCondition.place = m_hintMeta.targetPlace;
            m_hintMeta.targetPlace = GameStoryHintAppearPlace.None;
        }
    }


    /// <summary>
    /// Only hints with at least one GrantSoft action are saved. List.Find returns null when nothing
    /// matches, which makes this false.
    /// </summary>
    private bool IsNeedSave()
    {
        // These game events should not be saved
        if (m_hintMeta.targetPlace == GameStoryHintAppearPlace.RaceResults)
        {
            return false;
        }

        // Check if hint has "soft grant" actions, and because of this it is necessary to save it
        return !m_hintMeta.actions.IsNullOrEmtpy()
               && m_hintMeta.actions.Find((a) => a.actionType == GameStoryHintActionType.GrantSoft) != null;
    }


    public override string ToString()
    {
        return string.Format("GameEvent_GameStoryHint: name: {0}, tag: {1}", m_hintMeta.name, m_hintMeta.tag);
    }


    /// <summary>
    /// Null means nothing is saved, either because the hint is done or because it does not need
    /// saving. The meta id goes into intData1 for RestoreFromData.
    /// </summary>
    public override GameEventSaveData GetSaveData()
    {
        if (m_isDone)
        {
            return null;
        }

        if (IsNeedSave())
        {
            GameEventSaveData result = base.GetSaveData();
            result.intData1 = m_hintMeta.id;
            return result;
        }

        return null;
    }


    /// <summary>
    /// A negative id skips Init and leaves the meta unset; the base restore runs in both cases.
    /// </summary>
    public override bool RestoreFromData(GameEventSaveData dataBlock)
    {
        int hintId = dataBlock.intData1;

        if (hintId >= 0)
        {
            var db = SimpleDI.Resolve<DB.BaseModel>();
            Init(db.GetById<GameStoryHintMeta>(hintId));
        }

        return base.RestoreFromData(dataBlock);
    }


    /// <summary>
    /// Never shows over a modal window. In passive mode each listed place returns at once, except
    /// RaceResults, which waits for the detailed results animation to finish. Until it does,
    /// RaceResults, like any unlisted place, falls through to the checks below. An InPlace target
    /// shows anywhere; any other target shows only in plain WorldMap or Garage, and not in their
    /// WithContext variants.
    /// </summary>
    public override bool IsCanShowNow(State curState, BaseContext topContext)
    {
        // If window context is active - don't show a story hint over it
        if (topContext is UIModalWindowContext)
        {
            return false;
        }

        // If appears passively - don't try to show it until an opposite condition is met
        if (m_hintMeta.IsPassiveAppearMode())
        {
            switch (m_hintMeta.openCondition.place)
            {
                case GameStoryHintAppearPlace.InPlace:
                    return true;

                case GameStoryHintAppearPlace.WorldMap:
                    return curState == State.WorldMap;
                    
                case GameStoryHintAppearPlace.WorldMapWithContext:
                    return curState == State.WorldMapWithContext;

                case GameStoryHintAppearPlace.Garage:
                    return curState == State.Garage;

                case GameStoryHintAppearPlace.GarageWithContext:
                    return curState == State.GarageWithContext;

                case GameStoryHintAppearPlace.ChapterScreen:
                    return (curState == State.WorldMapWithContext) && (topContext.GetType() == typeof(UIRaceChainContext));
                
                case GameStoryHintAppearPlace.RaceResults:
                    var raceResultContext = topContext as UIRaceResultsDetailed;
                    if ((curState == State.RaceResultWithContext) && (raceResultContext != null))
                    {
                        return raceResultContext.isAnimationFinished;
                    }
                    break;
            }
        }

        if (m_hintMeta.targetPlace == GameStoryHintAppearPlace.InPlace)
        {
            return true;
        }

        return (curState == State.WorldMap) || (curState == State.Garage);
    }


    /// <summary>
    /// A Campaign highlight also drops any queued race chain window event. NeedOnlyMe may leave
    /// listToRemove null, so a new list is made in that case. This always returns true.
    /// </summary>
    public override bool IsNeedAddToQueue(ReadOnlyCollection<GameNotifyEvent> currentQueue, out List<GameNotifyEvent> listToRemove)
    {
        // Stories must не пересекаться друг с другом,
        // поэтому добавляем в очередь только, если там нет других сторей
        this.NeedOnlyMe<GameEvent_GameStoryHint>(currentQueue, out listToRemove);


        // Если отображается хинт, спрятанный под лупой кампании - нужно удалить всплывающее окно ЛюБаЧЕЙ
        bool needHighlighCampaignButton = m_hintMeta.highlight == GameStoryHintHighlightType.Campaign;

        if (needHighlighCampaignButton)
        {
            GameEvent_ShowRaceChainWindow evLubaChainWindow = FindFirstInQueue<GameEvent_ShowRaceChainWindow>(currentQueue);
            if (evLubaChainWindow != null)
            {
                if (listToRemove != null)
                {
                    listToRemove.Add(evLubaChainWindow);
                }
                else
                {
                    listToRemove = new List<GameNotifyEvent> {evLubaChainWindow};
                }
            }
        }


        return true;
    }


    public override bool IsShowDone()
    {
        return m_isDone;
    }


    /// <summary>
    /// Fixed value, the same for every story hint.
    /// </summary>
    public override int GetPriority()
    {
        return 1000;
    }


    /// <summary>
    /// Removes the view-ready handler in case a state change is still pending, and stops both
    /// coroutines so no dialog step or action runs after release.
    /// </summary>
    public override void Release()
    {
        GlobalEventSystem.GlobalEventSystem<GameStateViewReadyEvent>.EventHappened -= OnGameStateViewReady;

        if (m_highlightCoroutine != null)
        {
            TimeController.EndCoroutine(m_highlightCoroutine);
            m_highlightCoroutine = null;
        }

        if (m_dialogCoroutine != null)
        {
            TimeController.EndCoroutine(m_dialogCoroutine);
            m_dialogCoroutine = null;
        }

        base.Release();
    }


    /// <summary>
    /// If T is not current, the setup closure is stored and the hint shows only after
    /// GameStateViewReadyEvent. The closure reads States.current when it runs, so it gets the new
    /// state. Subscribing before Change puts the handler in place even if the event comes during
    /// Change. If T is already current, setup runs now and the hint shows at once.
    /// </summary>
    private void ChangeOrSetupState<T>(System.Action<T> setupAction = null)
        where T : BaseGameState
    {
        if (!States.IsCurrent<T>())
        {
            m_stateSetupAction = (setupAction != null) ? () => setupAction.Invoke(States.current as T) : null;
            GlobalEventSystem.GlobalEventSystem<GameStateViewReadyEvent>.EventHappened += OnGameStateViewReady;
            States.Change<T>();
        }
        else
        {
            if (setupAction != null)
            {
                var state = States.current as T;
                setupAction.Invoke(state);
            }

            ShowStoryHint();
        }
    }


    /// <summary>
    /// Returns false without showing anything for a disabled hint. An active hint with a Garage,
    /// WorldMap or ChapterScreen target moves there first. WorldMap rebuilds its initial contexts,
    /// and ChapterScreen also opens the campaign race chain of the last campaign. Other targets
    /// show wherever the app is.
    /// </summary>
    public override bool StartShow()
    {
        if (m_hintMeta.disable)
        {
            return false;
        }

        
        // Если хинт не появляется по особому условию - его нужно просто показать, в каком бы состоянии мы не находились
        if (!m_hintMeta.IsPassiveAppearMode())
        {
            // Show story hint in different app states
            switch (m_hintMeta.targetPlace)
            {
                case GameStoryHintAppearPlace.Garage:
                    ChangeOrSetupState<GarageGUIState>();
                    break;

                case GameStoryHintAppearPlace.WorldMap:
                    // Reload worldmap from the zero
                    ChangeOrSetupState<WorldMapState>(
                        (worldMap) => { worldMap.ClearAndPushInitialWorldMapContexts(); });
                    break;

                case GameStoryHintAppearPlace.ChapterScreen:
                    ChangeOrSetupState<WorldMapState>(
                        (worldMap) =>
                        {
                            worldMap.ClearAndPushInitialWorldMapContexts();

                            ContextOwner owner = CurrentContextOwner();
                            var mapContext = owner.Get<UIMapContext>();
                            mapContext.OpenCampaignRaceChain(-1, RaceContextData.lastCampaignId, true);
                        }
                    );
                    break;

                default:
                    // App is in garage or worldmap already
                    ShowStoryHint();
                    break;
            }
        }
        else
        {
            // App is in garage or worldmap already
            ShowStoryHint();
        }
        
        return true;
    }


    private void ShowStoryHint()
    {
        ShowNextDialogItem();
    }


    /// <summary>
    /// Each call first cancels a pending step, so only one item is ever scheduled. A null or empty
    /// list goes straight to the actions.
    /// </summary>
    private void ShowNextDialogItem()
    {
        if (m_dialogCoroutine != null)
        {
            TimeController.EndCoroutine(m_dialogCoroutine);
            m_dialogCoroutine = null;
        }


        if (m_dialog.IsNullOrEmtpy())
        {
            ExecuteGameStoryHintActionLater();
            return;
        }

        // Work is delayed one frame. Popping consumes m_dialog, the copy made in Init, not the
        // meta's own list.
        m_dialogCoroutine = TimeController.RunCoroutine(
                CoroutineUtilities.CallOnNextFrame(() =>
                {
                    ContextOwner owner = CurrentContextOwner();

                    if ((owner != null) && (m_dialog.Count > 0))
                    {
                        m_currentDialogItem = m_dialog.PopAt(0);


                        // Если мы собираемся выдать игроку редкую машину, которая у него уже есть - нужно поменять текст монолога
                        bool isCarAlreadyOwned = Command.GrantGameStoryCommand.IsAlredyHaveCar(m_currentDialogItem.reward);

                        if (!isCarAlreadyOwned)
                        {
                            Command.GrantGameStoryCommand.ExecuteHiddenCar(m_currentDialogItem.reward);
                        }
                        else
                        {
                            string messageLocKeyCarOwned = m_currentDialogItem.messageLocKey + CAR_OWNED_POSTFIX;
                            string answerLocKeyCarOwned = m_currentDialogItem.answerLocKey + CAR_OWNED_POSTFIX;
                            if (LocDB.HasKey(messageLocKeyCarOwned) && LocDB.HasKey(answerLocKeyCarOwned))
                            {
                                m_currentDialogItem = m_currentDialogItem.MemberwiseClone() as GameStoryDialogItem;
                                m_currentDialogItem.messageLocKey = messageLocKeyCarOwned;
                                m_currentDialogItem.answerLocKey = answerLocKeyCarOwned;
                            }
                            else
                            {
                                var hiddenUnlockCarId = m_currentDialogItem.reward.hiddenUnlockCarId;
                                Trace.LogErrorFormat("Story item:'{0}' with reward carId:{1} dont have alternative locKeys: '{2}' and '{3}'",
                                                     m_hintMeta.name, hiddenUnlockCarId, messageLocKeyCarOwned, answerLocKeyCarOwned);
                            }
                        }


                        // A non-essential reward shows a monologue that calls back into this
                        // method. An essential one pushes a reward screen, and OnRewardGained
                        // continues the loop.
                        if (!m_currentDialogItem.reward.IsEssential())
                        {
                            MonologueManager.ShowMonologue(owner, m_currentDialogItem, ShowNextDialogItem, MonologuePushMethodType.Push);
                        }
                        else
                        {
                            UIRewardContext rewardContext = owner.Push<UIRewardContext>();
                            rewardContext.LinkGameStoryReward(m_currentDialogItem.reward, m_currentDialogItem.characterId);
                            rewardContext.RewardGainedEvent += OnRewardGained;
                        }
                    }
                    else
                    {
                        // With no context owner, the remaining items are skipped and the actions
                        // run; m_dialog is not emptied.
                        ExecuteGameStoryHintActionLater();
                    }

                    // Cleared after the step runs, so Release or the next call does not end a
                    // finished coroutine.
                    m_dialogCoroutine = null;
                })
            );
    }


    /// <summary>
    /// Unsubscribes first, so one reward screen advances the dialog only once, then grants the
    /// reward before moving on.
    /// </summary>
    private void OnRewardGained(UIRewardContext rewardContext)
    {
        rewardContext.RewardGainedEvent -= OnRewardGained;

        if (m_currentDialogItem != null)
        {
            GrantGameStoryCommand.Execute(m_currentDialogItem.reward);
        }

        ShowNextDialogItem();
    }


    /// <summary>
    /// One-shot: it unsubscribes itself and runs the stored setup once, before showing, so the new
    /// state is prepared first.
    /// </summary>
    private void OnGameStateViewReady(GameStateViewReadyEvent e)
    {
        GlobalEventSystem.GlobalEventSystem<GameStateViewReadyEvent>.EventHappened -= OnGameStateViewReady;
        if (m_stateSetupAction != null)
        {
            m_stateSetupAction.Invoke();
            m_stateSetupAction = null;
        }
        ShowStoryHint();
    }


    /// <summary>
    /// Yields at least one frame end, then one per frame until S is current. If S is already
    /// current, it ends after one frame.
    /// </summary>
    private IEnumerator WaitForStateActivation<S>()
        where S : BaseState
    {
        do
        {
            yield return new WaitForEndOfFrame();
        } while (!States.IsCurrent<S>());
    }


    /// <summary>
    /// Runs actions in list order. Open actions wait until their state is current, so later actions
    /// run in the new state. When the app is already in that state, the wait lasts one frame.
    /// OpenGarageWithHiddenCar reads the last item of the meta's dialog, not the consumed copy.
    /// Unlisted action types are skipped.
    /// </summary>
    private IEnumerator ExecuteInstantActions()
    {
        for (int i = 0; (m_hintMeta.actions != null) && (i < m_hintMeta.actions.Count); ++i)
        {
            var action = m_hintMeta.actions[i];

            switch (action.actionType)
            {
                case GameStoryHintActionType.GrantSoft:
                    GameStoryHintActions.GrantSoftAction(action);
                    break;

                // Open garage (and show hidden car injected to story)
                case GameStoryHintActionType.OpenGarage:
                    GameStoryHintActions.OpenGarage(action);
                    yield return WaitForStateActivation<GarageGUIState>();
                    break;

                // Otherwise open (and show the LAST hidden car injected to story)
                case GameStoryHintActionType.OpenGarageWithHiddenCar:
                    if ((m_hintMeta != null) && !m_hintMeta.dialog.IsNullOrEmtpy())
                    {
                        int hiddenCarId = m_hintMeta.dialog.Last().reward.hiddenUnlockCarId;
                        GameStoryHintActions.OpenGarage(action, hiddenCarId);
                        yield return WaitForStateActivation<GarageGUIState>();
                    }
                    break;

                case GameStoryHintActionType.OpenWorldMap:
                    GameStoryHintActions.OpenWorldMap(action);
                    yield return WaitForStateActivation<WorldMapState>();
                    break;

                case GameStoryHintActionType.EnqueueNextStoryHint:
                    GameStoryHintActions.EnqueueNextStoryHint(action.actionParams);
                    break;
            }
        }
    }


    /// <summary>
    /// Actions start after a frame end. With no context owner the hint is still marked done, so the
    /// queue can move past it.
    /// </summary>
    private IEnumerator ExecuteGameStoryHintActions()
    {
        yield return new WaitForEndOfFrame();
        yield return ExecuteInstantActions();


        ContextOwner owner = CurrentContextOwner();
        if (owner == null)
        {
            // Это, возможно, баг, но сложно так сразу догадаться как исправить. Вылетаем с сообщениием об ошибке и продолжаем дальше
            SetDone();
            Trace.LogError("Cannot properly execute a story hint action - context owner is null!");
            yield break;
        }


        switch (m_hintMeta.highlight)
        {
            case GameStoryHintHighlightType.None:
                break;

            case GameStoryHintHighlightType.Back:
                UIHighlightHelper.Back(owner);
                break;

            case GameStoryHintHighlightType.Shop:
                UIHighlightHelper.Shop(owner);
                break;

            case GameStoryHintHighlightType.VIP:
                UIHighlightHelper.VIP(owner);
                break;

            // The four race-related highlights first reset the world map contexts, which does
            // nothing outside the world map.
            case GameStoryHintHighlightType.Campaign:
            {
                ClearWorldMap();
                ShowCampaignHint(owner);
                break;
            }

            case GameStoryHintHighlightType.ChapterReward:
                UIHighlightHelper.RaceChainFirstItem(owner, true);
                break;

            case GameStoryHintHighlightType.XRace:
                ClearWorldMap();
                UIHighlightHelper.XRace(owner);
                break;

            case GameStoryHintHighlightType.MonoRace:
                ClearWorldMap();
                UIHighlightHelper.MonoRace(owner);
                break;

            case GameStoryHintHighlightType.RandomRace:
                ClearWorldMap();
                UIHighlightHelper.RandomRace(owner);
                break;

            case GameStoryHintHighlightType.Garage:
                UIHighlightHelper.Garage(owner);
                break;

            case GameStoryHintHighlightType.CarTiles:
                UIHighlightHelper.CarTiles(owner);
                break;

            case GameStoryHintHighlightType.CarDelivery:
                UIHighlightHelper.CarDelivery(owner);
                break;

            case GameStoryHintHighlightType.CarDeliveryConfirmation:
                UIHighlightHelper.CarDeliveryConfirmation(owner);
                break;

            case GameStoryHintHighlightType.Upgrades:
                UIHighlightHelper.Upgrades(owner);
                break;

            case GameStoryHintHighlightType.UpgradeFirst:
                UIHighlightHelper.FirstUpgrade(owner);
                break;

            case GameStoryHintHighlightType.UpgradeSkipWithGoldButton:
                UIHighlightHelper.UpgradeSkipWithGoldButton(owner);
                break;

            case GameStoryHintHighlightType.Inventory:
                UIHighlightHelper.Inventory(owner);
                break;

            // An unlisted highlight type finishes at once, without waiting for a tutor fade.
            default:
                SetDone();
                yield break;
        }


        // With an active tutor fade the event finishes only when the fade closes; otherwise it
        // finishes now.
        var tutor = owner.Get<UITutorFadeContext>();
        if ((tutor != null) && (tutor.isActive))
        {
            tutor.OnCloseEvent += SetDone;
        }
        else
        {
            SetDone();
        }
    }


    private static void ClearWorldMap()
    {
        var worldMap = States.current as WorldMapState;
        if (worldMap != null)
        {
            worldMap.ClearAndPushInitialWorldMapContexts();
        }
    }


    /// <summary>
    /// The map context is flagged before highlighting, so the next display of the campaign race
    /// chain animates.
    /// </summary>
    private static void ShowCampaignHint(ContextOwner owner)
    {
        var mapContext = owner.Get<UIMapContext>();
        if (mapContext != null)
        {
            mapContext.forceAnimateCampaignRaceChainNextTime = true;
        }

        UIHighlightHelper.Campaign(owner);
    }


    /// <summary>
    /// The handle is stored so Release can stop the coroutine.
    /// </summary>
    private void ExecuteGameStoryHintActionLater()
    {
        m_highlightCoroutine = TimeController.RunCoroutine(ExecuteGameStoryHintActions());
    }


    private void SetDone()
    {
        m_isDone = true;
    }
}
