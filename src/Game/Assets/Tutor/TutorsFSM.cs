/*
 * Drives the in-game tutorials as a set of state machines. TutorialHelper is a scene MonoBehaviour
 * that holds the active machine. When player data arrives from the server, it works out a skip
 * flag and creates either an EmptyTutorFSM or a TutorialsRootFSM. The root forwards every race and
 * scene event to the static s_currentFSM, which StartFSM<T> replaces: first with
 * IntroStageTutorFSM, which plays the movie and then runs the steering, input, nitro and race
 * steps inside the first race, and after that race with BuyCarTutorFSM, which opens a garage
 * preview of the tutorial car. The progress flags in ShownTutorialsSaveData gate each step, and
 * SkipTutorials marks every tutorial shown and puts the helper into idle mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PelvaLix.InputControl.Enums;
using DB.Globals;
using DB.Meta;
using DB.Enums;
using DB;
using DI;
using Tutors.Utils;
using UI.Helpers;
using UI;
using UnityEngine;
using DynamicModels;
using SaveData;
using Command;
using Utils.CustomEvents;

namespace Tutors
{
    /// <summary>
    /// Base class for every tutorial machine. The virtual hooks default to doing nothing, to
    /// ProcessEndRace returning false and to CanExitRace returning true. The shared helpers resolve
    /// their services through DependencyInjector on each call.
    /// </summary>
    public class BasicTutorsFSM
    {
        static Action ahr;

        public BasicTutorsFSM()
        {

        }

        /// <summary>
        /// Read from GlobalParams on every access and never cached.
        /// </summary>
        protected GlobalParams.TutorsParams tutorParams { get { return GlobalParams.instance.tutorialParams; } }

        /// <summary>
        /// Records the start under the runtime type name, so each subclass is counted separately;
        /// nothing is recorded while tutorials are skipped.
        /// </summary>
        public virtual void Start()
        {
            if (TutorialHelper.IsSkipTutorials())
                return;

            Statistics.AddTutorialStarted(GetType().Name);
        }

        public virtual void ProcessSceneUnload() { }

        /// <summary>
        /// Called by StartFSM&lt;T&gt; on the outgoing machine, so each replacement logs a finish;
        /// subclasses add their own cleanup after base.Free.
        /// </summary>
        public virtual void Free()
        {
            if (TutorialHelper.IsSkipTutorials())
                return;

            Statistics.AddTutorialFinished(GetType().Name);
        }

        /// <summary>
        /// Records the state for stateType in the navigation history under owner's context, ahead
        /// of the state the caller opens next; BuyCarTutorFSM uses it with WorldMapState before
        /// opening the garage.
        /// </summary>
        protected static void PrependState(ContextOwner owner, Type stateType)
        {
            var histo = DependencyInjector.Resolve<NavigationHistoryManager>();
            var state = States.instance.GetStateForType(stateType);
            histo.StateLoadedWithContext((BaseGameState)state, owner);
        }

        /// <summary>
        /// The game stays paused until the "Restart" monologue closes. PushMonologueAndPauseGame
        /// unpauses before running the callback, so the forced exit to RaceReloadState happens on
        /// an unpaused game.
        /// </summary>
        protected static void RestartWithMsgBox(ContextOwner owner)
        {
            PushMonologueAndPauseGame(owner, MonologueId("Restart"), () =>
            {
                RaceGameCtx.instance.raceManager.ForceExitAndChangeState<RaceReloadState>();
            });
        }

        protected static void ShowCannotExitRaceMsgBox(ContextOwner owner)
        {
            UIModalWindowContext.Show(owner, "#intro", "#finish_first", "#ui_ok");
        }

        /// <summary>
        /// Swaps the machine shared through the static s_currentFSM. It does nothing while
        /// tutorials are skipped, and nothing when the current machine is already of type T, so
        /// Start is not run twice and the current progress is kept. Otherwise the old machine is
        /// freed before the new one starts, which lets the intro machine stop its coroutines before
        /// the next machine runs.
        /// </summary>
        protected void StartFSM<T>() where T : BasicTutorsFSM, new()
        {
            if (TutorialHelper.IsSkipTutorials())
                return;

            if (s_currentFSM != null)
            {
                if (s_currentFSM.GetType() == typeof(T))
                    return;
                s_currentFSM.Free();
            }

            s_currentFSM = new T();
            s_currentFSM.Start();
        }

        /// <summary>
        /// Static so that SkipTutorials and BuyCarTutorFSM can read it without an instance.
        /// </summary>
        public static int tutorialBuyCarId { get { return GlobalParams.instance.tutorialParams.tutorialBuyCarId; } }

        protected bool IsShown(TutorialKeys tutorialId)
        {
            var shown = TutorialHelper.GetSaveData().IsTutorialShown(tutorialId);
            return shown;
        }

        protected bool IsStarted(TutorialKeys tutorialId)
        {
            var started = TutorialHelper.GetSaveData().IsTutorialStarted(tutorialId);
            return started;
        }

        /// <summary>
        /// The setters and ResetShown pass the key as an int, while the queries above pass the enum
        /// itself.
        /// </summary>
        protected void SetShown(TutorialKeys tutorialId)
        {
            TutorialHelper.GetSaveData().SetTutorialShown((int)tutorialId, true);
        }

        protected void ResetShown(TutorialKeys tutorialId)
        {
            TutorialHelper.GetSaveData().ResetTutorialShown((int)tutorialId);
        }

        protected void SetStarted(TutorialKeys tutorialId)
        {
            TutorialHelper.GetSaveData().SetTutorialStarted((int)tutorialId, true);
        }

        /// <summary>
        /// Scans every MonologueMetaMivatro row for a message equal to "#tut_" plus key, and the
        /// first match wins. For example, "Restart" looks for "#tut_Restart". It returns -1 when no
        /// row matches, and callers pass that on to MonologueManager unchanged.
        /// </summary>
        protected static int MonologueId(string key)
        {
            var messages = DependencyInjector.Resolve<BaseModel>().QueryAll<MonologueMetaMivatro>();
            var refKey = "#tut_" + key;

            foreach (var m in messages)
                if (m.message == refKey)
                    return m.id;

            return -1;
        }

        protected static IEnumerator ChangeStateLater<T>() where T : BaseGameState
        {
            // Waits one frame before the state change, so the change happens outside the caller's
            // current frame.
            yield return null;
            States.Change<T>();
        }

        /// <summary>
        /// Always skips one frame; it waits the extra delay in seconds only when the delay is
        /// positive, so zero or a negative value adds no wait.
        /// </summary>
        protected static IEnumerator PushMonologueLater(ContextOwner owner, int id, Action action, float delay = 0)
        {
            yield return null;

            if (delay > 0)
                yield return new WaitForSeconds(delay);

            PushMonologue(owner, id, action);
        }

        protected static void PushMonologue(ContextOwner owner, int id, Action action)
        {
            // This overload sends an empty parameter array; the params overload below forwards the
            // caller's values.
            MonologueManager.ShowMonologue(owner, id, action, MonologuePushMethodType.Push, true, new object[0]);
        }
        
        protected static void PushMonologue(ContextOwner owner, int id, Action action, params object[] messageParams)
        {
            MonologueManager.ShowMonologue(owner, id, action, MonologuePushMethodType.Push, true, messageParams);
        }
        

        /// <summary>
        /// The close callback unpauses the game first and then runs the optional action. The pause
        /// is set after the monologue is pushed.
        /// </summary>
        protected static void PushMonologueAndPauseGame(ContextOwner owner, int id, Action action = null)
        {
            var mgr = DependencyInjector.Resolve<GameManager>();

            PushMonologue(owner, id, () =>
            {
                mgr.SetGamePause(false);
                action.SafeCall();
            });

            mgr.SetGamePause(true);
        }

        protected void TipAndPauseGame(ContextOwner owner, Transform target,
                                       string tipKey, TutorTipPreset preset, 
                                       TutorHighlightShape type = TutorHighlightShape.Circle,
                                       Action onClose = null)
        {
            // Wraps the single transform in a TipTargetList so that both overloads share one
            // implementation.
            var targets = new TipTargetList(target);

            TipAndPauseGame(owner, targets, tipKey, preset, type, onClose);
        }

        protected void TipAndPauseGame(ContextOwner owner, TipTargetList targets, 
                                       string tipKey, TutorTipPreset preset,
                                       TutorHighlightShape type = TutorHighlightShape.Circle,
                                       Action onClose = null)
        {
            // The game is paused before the tip appears and unpaused when the tip closes, before
            // onClose runs. tipKey is localized through LocDB.
            var mgr = DependencyInjector.Resolve<GameManager>();

            mgr.SetGamePause(true);
            UITutorFadeContext.Tip(owner, targets, LocDB.Get(tipKey), () =>
            {
                mgr.SetGamePause(false);
                onClose.SafeCall();
            }, type, preset);
        }

        /// <summary>
        /// Only tops the balance up to exactly the amount asked for and never takes money away. For
        /// example, a total of 300 with a need of 1000 adds 700, and a total of 1500 adds nothing.
        /// </summary>
        protected static void EnsurePlayerHasMoney(int money)
        {
            var moneyManager = DependencyInjector.Resolve<MoneyManager>();
            if (moneyManager.totalMoney < money)
                moneyManager.AddMoney(money - moneyManager.totalMoney);
        }

        /// <summary>
        /// Same rule as EnsurePlayerHasMoney, applied to gold.
        /// </summary>
        protected static void EnsurePlayerHasGold(int gold)
        {
            var moneyManager = DependencyInjector.Resolve<MoneyManager>();
            if ( moneyManager.totalGold < gold )
            {
                moneyManager.AddGold( gold - moneyManager.totalGold );
            }
        }

        protected static void ToRaceResultState()
        {
            // Skips the change when RaceResultState is already current, so that state is not
            // entered a second time.
            if (States.current is RaceResultState == false)
                States.Change<RaceResultState>();
        }

        /// <summary>
        /// Subclasses return true once they have acted on the race end; BuyCarTutorFSM does so
        /// after scheduling the garage step, and IntroStageTutorFSM after handing over to
        /// BuyCarTutorFSM.
        /// </summary>
        public virtual bool ProcessEndRace(ContextOwner owner, bool isWin)
        {
            return false;
        }

        public virtual bool CanExitRace(ContextOwner owner)
        {
            return true;
        }

        public virtual void ProcessRaceStarted(int stageId)
        {
        }

        public virtual void ProcessRaceRestart(ContextOwner owner)
        {
        }

        public virtual void ProcessIntroMovieCompleted()
        {
        }

        public virtual void ProcessRaceWindowOpened(ContextOwner owner)
        {
        }
        /// <summary>
        /// Shared by every machine instance. It starts as an EmptyTutorFSM, and its only
        /// reassignment is new T() in StartFSM&lt;T&gt;, so the root's forwarding calls never reach
        /// null.
        /// </summary>
        protected static BasicTutorsFSM s_currentFSM = new EmptyTutorFSM();

        public virtual void ProcessMeetPolice(ContextOwner owner)
        {
            ShowPoliceTutor(owner);
        }

        /// <summary>
        /// The flag is set before the monologue is pushed, so each later police meeting finds it
        /// shown and stacks no second monologue.
        /// </summary>
        void ShowPoliceTutor(ContextOwner owner)
        {
            if ( !IsShown( TutorialKeys.MeetPolice ) )
            {
                SetShown( TutorialKeys.MeetPolice );
                PushMonologueAndPauseGame( owner, MonologueId( "Meet_police" ) );
            }
        }
    }

    /// <summary>
    /// Used when tutorials are skipped or idle. It keeps every base default and also silences the
    /// police monologue.
    /// </summary>
    public class EmptyTutorFSM : BasicTutorsFSM
    {
        public override void ProcessMeetPolice(ContextOwner owner)
        {
        }
    }

    /// <summary>
    /// Started by IntroStageTutorFSM when the first race ends. Its only job is, on the race end it
    /// receives, to set up a garage preview of the tutorial car unless the BuyCar tutorial was
    /// already shown.
    /// </summary>
    public class BuyCarTutorFSM : BasicTutorsFSM
    {
        private ContextOwner m_owner;

        public BuyCarTutorFSM()
        {

        }

        /// <summary>
        /// Resets the delivery state and clears the purchased flag, so the tutorial car can be
        /// bought again during the tutorial.
        /// </summary>
        private void PrepareTutorCar()
        {
            DynamicModelManager.Get<CarDelivery>().ResetDeliveryState(tutorialBuyCarId);
            var proxy = DependencyInjector.Resolve<SaveDataProxy>();
            if (proxy.Get<PlayerCarsSaveData>().IsCarPurchased(tutorialBuyCarId))
            {
                proxy.Get<PlayerCarsSaveData>().SetCarPurchased(tutorialBuyCarId, false);
            }
        }

        /// <summary>
        /// Tops credits up to the tutorial car's creditsCost. It does nothing when no car meta
        /// exists for tutorialBuyCarId. SkipTutorials also uses it before the forced purchase.
        /// </summary>
        public static void MakeSurePlayerHasMoneyToBuyTutorCar()
        {
            var db = DependencyInjector.Resolve<BaseModel>();
            var tutorialCarMeta = db.GetById<PlayerCarMetaMivatro>(tutorialBuyCarId);

            if (tutorialCarMeta != null)
            {
                EnsurePlayerHasMoney(tutorialCarMeta.creditsCost);
            }
        }

        /// <summary>
        /// The world map is put into the history and the tutorial car is stored as the last
        /// selected car before the garage is asked to go to a car immediately.
        /// </summary>
        private void OpenGarageTutorCarPreview(ContextOwner owner)
        {
            PrependState(owner, typeof(WorldMapState));
            DependencyInjector.Resolve<SaveDataProxy>().Get<CarSelectionSaveData>().SetLastCarSelected(tutorialBuyCarId);
            States.State<GarageGUIState>().GoToCarImmediately();
        }

        /// <summary>
        /// Returns false, leaving the race end to the caller, when BuyCar was already shown or the
        /// last race used a hardcoded car; otherwise it defers the garage setup by a coroutine and
        /// reports the race end as handled.
        /// </summary>
        public override bool ProcessEndRace(ContextOwner owner, bool isWin)
        {
            if (IsShown(TutorialKeys.BuyCar) || RaceContextData.IsLastRaceCarHardcoded())
            {
                return false;
            }
            TimeController.RunCoroutine(StartGarageTutorLater(owner));
            return true;
        }

        private IEnumerator StartGarageTutorLater(ContextOwner owner)
        {
            yield return null; // Reduce exception (at next iteration some state will be released)

            // The car reset and money top-up come before the garage opens, and the shown flag is
            // set last, only after the garage preview has been opened.
            PrepareTutorCar();
            MakeSurePlayerHasMoneyToBuyTutorCar();
            OpenGarageTutorCarPreview(owner);

            SetShown(TutorialKeys.BuyCar);
        }
    }

    /// <summary>
    /// Runs the first-launch flow: intro movie, tutorial race, then the steering, input scheme,
    /// input hint and nitro tips, each shown on a paused game through a UITutorFadeContext whose
    /// close event starts the next step.
    /// </summary>
    public class IntroStageTutorFSM : BasicTutorsFSM
    {
        /// <summary>
        /// The states advance in the declared order. MOVIE is set by Start, RACE_START by Reset,
        /// the three tip states by the coroutine starters, and RACE when the nitro tip closes.
        /// </summary>
        enum FSMState { MOVIE, RACE_START, INPUT_SCHEME_SELECTION, INPUT_TIP, NITRO_TIP, RACE }
        FSMState m_state;

        /// <summary>
        /// Resolved on every access, so it always reads the current InputControlSaveData.
        /// </summary>
        SaveData.InputControlSaveData inputControl { get { return DependencyInjector.Resolve<SaveDataProxy>().Get<InputControlSaveData>(); } }

        public override void Start()
        {
            base.Start();
            m_state = FSMState.MOVIE;
            // Playing movie 0 leads to ProcessIntroMovieCompleted, forwarded by the root, which
            // loads the tutorial race.
            States.State<MovieState>().PlayMovie(0);
        }

        public override void Free()
        {
            base.Free();
            // Both Free and a scene unload stop the pending tip coroutines, so none of them
            // resumes after the machine is replaced or the scene goes away.
            CancelCoroutines();
        }

        public override void ProcessSceneUnload()
        {
            base.ProcessSceneUnload();
            CancelCoroutines();
        }

        /// <summary>
        /// When an owner is given, the close event of its UITutorFadeContext is reset, so closing a
        /// tip already on screen no longer starts the next step. Each tracked coroutine is then
        /// ended and its handle cleared. Free and scene unload pass no owner, so they only stop the
        /// coroutines.
        /// </summary>
        void CancelCoroutines(ContextOwner owner = null)
        {
            if(owner != null)
            {
                var tutor = owner.Get<UITutorFadeContext>();
                if (tutor != null)
                {
                    tutor.ResetCloseEvent();
                }
            }

            if (m_nitroCoroutine != null)
            {
                TimeController.EndCoroutine(m_nitroCoroutine);
                m_nitroCoroutine = null;
            }
            
            if (m_inputSchemeSelectionCoroutine != null)
            {
                TimeController.EndCoroutine(m_inputSchemeSelectionCoroutine);
                m_inputSchemeSelectionCoroutine = null;
            }

            if (m_inputTipCoroutine != null)
            {
                TimeController.EndCoroutine(m_inputTipCoroutine);
                m_inputTipCoroutine = null;
            }
        }

        /// <summary>
        /// Takes the stage whose raceChainId equals the tutorialRaceChainId parameter, remembers it
        /// as the race to load, and saves its hardcoded car as the last selected car.
        /// </summary>
        void ChooseTutorStageAndCar()
        {
            var db = DependencyInjector.Resolve<BaseModel>();
            int chainId = GlobalParams.instance.tutorialParams.tutorialRaceChainId;
            var stage = db.Get<StageMetaMivatro>(x => x.raceChainId == chainId);

            m_introCarId = stage.hardcodedCarId;
            RaceContextData.RememberRace(stage, 5000, RaceType.Race);

            DependencyInjector.Resolve<SaveDataProxy>().Get<CarSelectionSaveData>().SetLastCarSelected(m_introCarId);
        }

        /// <summary>
        /// Choosing the race must come before Reset and LoadRace. Reset puts the machine in
        /// RACE_START, which ProcessRaceWindowOpened requires.
        /// </summary>
        public override void ProcessIntroMovieCompleted()
        {
            ChooseTutorStageAndCar();
            Reset();
            States.State<LoadRaceState>().LoadRace();
        }

        public override void ProcessMeetPolice(ContextOwner owner)
        {
            // The police monologue is held back while any input or nitro tip is pending, so it
            // cannot overlap a paused tip. It may still show in MOVIE, RACE_START and RACE.
            if ( m_state == FSMState.INPUT_SCHEME_SELECTION ||
                 m_state == FSMState.INPUT_TIP ||
                 m_state == FSMState.NITRO_TIP )
            {
                return;
            }

            base.ProcessMeetPolice(owner);
        }

        /// <summary>
        /// Leaving the race is allowed only after the tutorial stage is marked shown. In that case
        /// pending tips are cancelled and an Exit result is recorded. Otherwise a modal is shown
        /// and the exit is refused.
        /// </summary>
        public override bool CanExitRace(ContextOwner owner)
        {
            if (IsShown(TutorialKeys.TutorialStage))
            {
                CancelCoroutines(owner);
                Statistics.SetTutorialIntroStageResult(IntroStageResult.Exit);
                return true;
            }
            else
            {
                UIModalWindowContext.Show(owner, "#intro", "#finish_first", "#ui_ok");
                return false;
            }
        }

        public override void ProcessRaceWindowOpened(ContextOwner owner)
        {
            // Only the first race window after a load or restart starts the tip chain, because the
            // state leaves RACE_START just below.
            if (m_state != FSMState.RACE_START)
                return;

            CancelCoroutines(owner);

            ResetShown(TutorialKeys.MeetPolice); // to show in the bottom event cases

                if (m_state != FSMState.INPUT_SCHEME_SELECTION)
                {
                    // The state is changed before the coroutine starts, so a repeated window-open
                    // event fails the RACE_START guard.
                    m_state = FSMState.INPUT_SCHEME_SELECTION;

                    // we need to retreive buttons from massive instantinated context item
                    // but we have clear context to destroy
                    m_inputSchemeSelectionCoroutine = TimeController.RunCoroutine(SteeringTypeSelectionCoroutine(owner));
                }
            }

        /// <summary>
        /// Waits out any pause already in effect, such as a monologue, before pausing and locking
        /// the UI itself. Callers yield this enumerator so their next step runs only after the
        /// lock.
        /// </summary>
        IEnumerator SafePauseGameAndLock(ContextOwner owner)
        {
            var mgr = DependencyInjector.Resolve<GameManager>();
            
            while (mgr.gamePaused)
                yield return null;

            mgr.SetGamePause(true);
            GameUI.Lock(owner);
        }

        // input tutors
        Coroutine m_inputSchemeSelectionCoroutine; // persistent after context destruction

        /// <summary>
        /// Pushes the fade context and subscribes to its close event before showing the steering
        /// choice, then unlocks the UI; the game stays paused until the player closes the screen.
        /// On close, tilt steering goes on to the input scheme choice, and any other steering
        /// forces Auto acceleration with on-screen brakes, raises InputSchemeChangeEvent and moves
        /// straight to the input hint.
        /// </summary>
        IEnumerator SteeringTypeSelectionCoroutine(ContextOwner owner)
        {
            yield return SafePauseGameAndLock(owner);

            var tutor = owner.Push<UITutorFadeContext>();
            tutor.OnCloseEvent += () =>
            {
                DependencyInjector.Resolve<GameManager>().SetGamePause(false);
                if (inputControl.GetSelectedProfile().steering == SteeringType.DeviceTilt)
                {
                    m_inputSchemeSelectionCoroutine = TimeController.RunCoroutine(InputSchemeSelectionCoroutine(owner));
                }
                else
                {
                    inputControl.SetControlScheme(AccelerationType.Auto, BrakeType.OnScreen);
                    GlobalEventSystem.GlobalEventSystem<InputSchemeChangeEvent>.Raise(new InputSchemeChangeEvent());
                    InitiateInputHintTutor(owner);
                }
            };
            tutor.inputTutorScreens.ShowSteeringTypeSelectionTutor();

            GameUI.Unlock(owner);
        }

        /// <summary>
        /// Reached only for tilt steering. The race runs unpaused for inputSchemeTutorDelay seconds
        /// before the scheme choice appears, and closing it moves on to the input hint.
        /// </summary>
        IEnumerator InputSchemeSelectionCoroutine(ContextOwner owner)
        {
            yield return new WaitForSeconds(GlobalParams.instance.tutorialParams.inputSchemeTutorDelay);
            yield return SafePauseGameAndLock(owner);

            var tutor = owner.Push<UITutorFadeContext>();
            tutor.OnCloseEvent += () =>
            {
                InitiateInputHintTutor(owner);
            };

            tutor.inputTutorScreens.ShowInputSchemeSelectionTutor();

            GameUI.Unlock(owner);
        }

        Coroutine m_inputTipCoroutine;

        /// <summary>
        /// After inputTutorDelay seconds of unpaused driving, shows the tilt hint or the arrows
        /// hint according to the steering of the selected profile; closing it leads on to the nitro
        /// step.
        /// </summary>
        IEnumerator InputTipCoroutine(ContextOwner owner)
        {
            yield return new WaitForSeconds(GlobalParams.instance.tutorialParams.inputTutorDelay);
            yield return SafePauseGameAndLock(owner);

            var tutor = owner.Push<UITutorFadeContext>();
            tutor.OnCloseEvent += () =>
            {
                ShowSkipOrContinueTutorDialog(owner);
            };

            if(inputControl.GetSelectedProfile().steering == SteeringType.DeviceTilt)
            {
                tutor.inputTutorScreens.ShowTiltSteeringTipTutor();
            }
            else
            {
                tutor.inputTutorScreens.ShowArrowsSteeringTipTutor();
            }

            GameUI.Unlock(owner);
        }

        /// <summary>
        /// Shows no dialog here: it only unlocks the UI for owner and starts the nitro step.
        /// </summary>
        void ShowSkipOrContinueTutorDialog(ContextOwner owner)
        {
            UI.GameUI.Unlock(owner);
            InitiateNitroTutor(owner);
        }

        /// <summary>
        /// Unpauses the game, which is still paused when the arrows branch of the steering step
        /// calls this from its close handler. The selection handle is cleared because that
        /// coroutine has already finished.
        /// </summary>
        void InitiateInputHintTutor(ContextOwner owner)
        {
            var mgr = DependencyInjector.Resolve<GameManager>();
            mgr.SetGamePause(false);

            m_inputSchemeSelectionCoroutine = null;

            m_state = FSMState.INPUT_TIP;
            m_inputTipCoroutine = TimeController.RunCoroutine(InputTipCoroutine(owner));
        }

        void InitiateNitroTutor(ContextOwner owner)
        {
            var mgr = DependencyInjector.Resolve<GameManager>();
            mgr.SetGamePause(false);

            m_inputSchemeSelectionCoroutine = null;
            // Both earlier coroutines have finished by now, so only their handles are cleared and
            // none is ended.
            m_inputTipCoroutine = null;

            m_state = FSMState.NITRO_TIP;
            m_nitroCoroutine = TimeController.RunCoroutine(NitroCoroutine(owner));
        }

        Coroutine m_nitroCoroutine;
        /// <summary>
        /// Set by ChooseTutorStageAndCar and saved there as the last selected car.
        /// </summary>
        int m_introCarId;

        /// <summary>
        /// After nitroTutorDelay, refills nitro over several frames with the UI locked, waits until
        /// no pause is active, then highlights the nitro button together with the Intro_Nitro
        /// component. The state becomes RACE only when that tip closes.
        /// </summary>
        IEnumerator NitroCoroutine(ContextOwner owner)
        {
            yield return new WaitForSeconds(GlobalParams.instance.tutorialParams.nitroTutorDelay);

            var nitro = RaceGameCtx.instance.playerCar.GetComponent<CarNitro>();

            // This caps how many frames the fill loop may run. For example, with nitroMax 1 and
            // nitroCurrent 0.3, maxWait is ceil(0.7 / 0.05) = 14, and the pre-decrement allows at
            // most 13 passes of 0.05 each.
            int maxWait = Mathf.CeilToInt((nitro.nitroMax - nitro.nitroCurrent) / 0.05f);

            // Если спешить, то на 20-ом тике будет полный нитро
            GameUI.Lock(owner);
            while (nitro.nitroCurrent < nitro.nitroMax && --maxWait > 0)
            {
                nitro.AddNitro(nitro.nitroMax * 0.05f, true);
                yield return null;
            }
            // Adds whatever is still missing after the loop, such as the last 0.05 in the example
            // above, so that nitro ends full.
            nitro.AddNitro((nitro.nitroMax - nitro.nitroCurrent), false);

            var mgr = DependencyInjector.Resolve<GameManager>();
            while (mgr.gamePaused)
                yield return null;

            GameUI.Unlock(owner);

            // The on-screen input view, which hides the save-data property of the same name inside
            // this method.
            var inputControl = UIInputControl.instance.currentView;
            var targets = new TipTargetList(inputControl.GetGUIComponent("NitroActivate"));
            targets.Add( TutorHighlightUtils.LoadGUIComponent( "Intro_Nitro" ), null);

            TipAndPauseGame(owner, targets,
                            "#tut_tip_Use_nitro", TutorTipPreset.Custom1,
                            TutorHighlightShape.Circle, () =>
                            {
                                m_state = FSMState.RACE;
                            });

            // The handle is cleared once the tip is shown, not when it closes; the state change to
            // RACE waits for the close.
            m_nitroCoroutine = null;
        }

        /// <summary>
        /// Handles only the first race end. It marks the tutorial stage shown and replaces this
        /// machine with BuyCarTutorFSM, which frees this machine and stops its coroutines. It then
        /// forwards the same race end to the new machine and reports it handled whatever that
        /// machine returns.
        /// </summary>
        public override bool ProcessEndRace(ContextOwner owner, bool isWin)
        {
            if (IsShown(TutorialKeys.TutorialStage))
                return false;

            SetShown(TutorialKeys.TutorialStage);

            StartFSM<BuyCarTutorFSM>();
            s_currentFSM.ProcessEndRace(owner, isWin);

            return true;
        }

        public override void ProcessRaceStarted(int stageId)
        {
        }

        public override void ProcessRaceRestart(ContextOwner owner)
        {
            // A restart puts the state back to RACE_START, so the next race window starts the
            // steering step again.
            Reset();
        }

        void Reset()
        {
            m_state = FSMState.RACE_START;

            // Input settings go back to their defaults, undoing any scheme chosen in an earlier
            // attempt.
            inputControl.ResetToDefaults(true);
        }
    }

    /// <summary>
    /// The machine held by TutorialHelper. It chooses the first tutorial in Start and forwards
    /// every event to s_currentFSM.
    /// </summary>
    public class TutorialsRootFSM : BasicTutorsFSM
    {
        public TutorialsRootFSM()
        {
        }

        public override void ProcessSceneUnload()
        {
            s_currentFSM.ProcessSceneUnload();
        }

        /// <summary>
        /// Debug aid. skipBefore must name a TutorialKeys member; empty or unparseable text changes
        /// nothing. Every key is reset, then every key before the named one, in the ascending value
        /// order of Enum.GetValues, is marked shown. For example, with members A, B and C and the
        /// value B, only A ends up shown.
        /// </summary>
        void Cheat__SkipTutorials()
        {
            string skipBefore = GlobalParams.instance.debugParams.skipTutorialsBefore;
            if (string.IsNullOrEmpty(skipBefore))
                return;

            TutorialKeys point;
            try
            {
                point = (TutorialKeys)Enum.Parse(typeof(TutorialKeys), skipBefore);
            }
            catch (Exception) { return; }

            var values = Enum.GetValues(typeof(TutorialKeys));

            foreach (TutorialKeys value in values)
                ResetShown(value);

            foreach (TutorialKeys value in values)
            {
                if (value == point)
                    break;

                SetShown(value);
            }
        }

        public override void Start()
        {
            // The cached save data is refreshed before any flag is read, and the debug skip runs
            // before the TutorialStage check so its flags take effect.
            TutorialHelper.UpdateState();
            base.Start();
            Cheat__SkipTutorials();
            
            // The skip flag itself was computed earlier by UpdateSkipFlag; the debug skip above
            // sets tutorial flags only.
            if (TutorialHelper.IsSkipTutorials())
            {
                States.Change<WorldMapState>();
                return;
            }

            if (!IsShown(TutorialKeys.TutorialStage))
                StartFSM<IntroStageTutorFSM>();
            else
                States.Change<WorldMapState>();
        }

        public override void ProcessMeetPolice(ContextOwner owner)
        {
            s_currentFSM.ProcessMeetPolice(owner);
        }

        public override bool ProcessEndRace(ContextOwner owner, bool isWin)
        {
            return s_currentFSM.ProcessEndRace(owner, isWin);
        }

        public override void ProcessIntroMovieCompleted()
        {
            s_currentFSM.ProcessIntroMovieCompleted();
        }

        public override bool CanExitRace(ContextOwner owner)
        {
            return s_currentFSM.CanExitRace(owner);
        }

        public override void ProcessRaceStarted(int stageId)
        {
            s_currentFSM.ProcessRaceStarted(stageId);
        }

        public override void ProcessRaceWindowOpened(ContextOwner owner)
        {
            s_currentFSM.ProcessRaceWindowOpened(owner);
        }

        public override void ProcessRaceRestart(ContextOwner owner)
        {
            s_currentFSM.ProcessRaceRestart(owner);
        }
    }

    /// <summary>
    /// Offers the player a choice between following the tutorial and skipping it, and applies the
    /// skip.
    /// </summary>
    public static class SkipTutorials
    {
        public static void ShowSkipDialog(ContextOwner owner, TutorialsSkipType when, Action onSkip, Action onTutor)
        {
            // TutorialsSkipType.First selects the first prompt text; any other value selects the
            // second.
            string text = when == TutorialsSkipType.First ? "#tut_skip_tutorial_1" : "#tut_skip_tutorial_2";
            UIModalWindowContext.ShowLocalized(owner,
                                            string.Empty,
                                            LocDB.Get(text),
                                            LocDB.Get("#tut_Tutor"),
                                            LocDB.Get("#tut_Skip"),
                                            () =>
                                            {
                                                // The Tutor button removes the modal itself before
                                                // running onTutor; the Skip button applies the skip
                                                // and runs onSkip.
                                                owner.UnsafeRemove<UIModalWindowContext>();
                                                onTutor.Call();
                                            },
                                            () =>
                                            {
                                                DoSkip(when);
                                                onSkip.Call();
                                            }).SetCancelableByButtonOnly(true);
        }

        /// <summary>
        /// Gives the player the tutorial car even when skipping: credits are topped up to its price
        /// before the buy-and-deliver command runs.
        /// </summary>
        private static void FastBuyAndDeliverCar()
        {
            BuyCarTutorFSM.MakeSurePlayerHasMoneyToBuyTutorCar();
            BuyAndDeliverCarCheatCommand.Execute(BasicTutorsFSM.tutorialBuyCarId, false); // 'isNotificated' param can be any - no recievers yet
        }

        private static void DoSkip(TutorialsSkipType when)
        {
            // The car is granted before idle mode and the all-shown flags are set.
            FastBuyAndDeliverCar();

            TutorialHelper.SetIdleMode();
            var proxy = DependencyInjector.Resolve<SaveDataProxy>();
            var save = proxy.Get<ShownTutorialsSaveData>();
            save.SetAllTutorialsShown();
            Statistics.SetTutorialsSkipped(when);

        }
    }

    /// <summary>
    /// Scene singleton that owns the active machine and the shared skip flag. Its static methods
    /// that use s_instance expect Awake to have run, while GetFSM returns null when no instance
    /// exists.
    /// </summary>
    public class TutorialHelper : MonoBehaviour
    {
        static TutorialHelper s_instance;
        Action m_tutorialShowIteratorMoveNext;

        /// <summary>
        /// Lazily filled by GetSaveData and refreshed by UpdateState, including at each root Start.
        /// </summary>
        private static ShownTutorialsSaveData s_shownTutorialsSaveData;

        /// <summary>
        /// Written only by UpdateSkipFlag and SetIdleMode; every IsSkipTutorials check reads it.
        /// </summary>
        static private bool s_skipTutorial = false;

        private BasicTutorsFSM m_fsm;

        /// <summary>
        /// No machine is created here. StartFSM runs when PlayerDataHasAppliedFromServerEvent is
        /// raised.
        /// </summary>
        private void Awake()
        {
            s_instance = this;
            UpdateState();
            GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += OnNewDataFromServer;
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        private void OnSceneUnloaded(UnityEngine.SceneManagement.Scene scene)
        {
            // The root forwards this call to s_currentFSM, where the intro machine stops its
            // pending coroutines.
            if (s_instance.m_fsm != null)
            {
                s_instance.m_fsm.ProcessSceneUnload();
            }
        }

        private void OnDestroy()
        {
            // Both subscriptions made in Awake are removed, so a destroyed helper receives no more
            // events.
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= OnSceneUnloaded;
            GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnNewDataFromServer;
        }

        static public void UpdateState()
        {
            s_shownTutorialsSaveData = DependencyInjector.Resolve<SaveDataProxy>().Get<ShownTutorialsSaveData>();
        }

        public static ShownTutorialsSaveData GetSaveData()
        {
             if (s_shownTutorialsSaveData == null)
                UpdateState();

            return s_shownTutorialsSaveData;
        }

        /// <summary>
        /// Back is refused for a null owner and while either a tutorial fade or a monologue panel
        /// is active.
        /// </summary>
        public static bool CanBack(ContextOwner owner)
        {
            if (owner == null)
                return false;

            bool tutor = owner.IsActive<UITutorFadeContext>();
            bool monol = owner.IsActive<UITutorMonologuePanelContext>();

            return !tutor && !monol;
        }

        public static bool IsSkipAnimations()
        {
            var debug = GlobalParams.instance.debugParams;
            return !debug.tutorsAnimationsOn;
        }

        void OnNewDataFromServer(PlayerDataHasAppliedFromServerEvent eventData)
        {
            StartFSM();
        }

        /// <summary>
        /// Recomputes the skip flag on every call. When skipping, it installs an EmptyTutorFSM
        /// without starting it and returns false. Otherwise it starts a fresh root, and because
        /// s_currentFSM is static, the root's StartFSM&lt;IntroStageTutorFSM&gt; returns early if
        /// the intro is already running.
        /// </summary>
        public static bool StartFSM()
        {
            s_instance.UpdateSkipFlag();
            
            if (IsSkipTutorials())
            {
                s_instance.m_fsm = new EmptyTutorFSM();
                return false;  
            }
            else
            {
                s_instance.m_fsm = new TutorialsRootFSM();
                GetFSM().Start();
                return true;
            }
        }

        /// <summary>
        /// Used by DoSkip. It turns tutorials off for the session, without recomputing from save
        /// data, until the next StartFSM.
        /// </summary>
        public static void SetIdleMode()
        {
            s_skipTutorial = true;
            s_instance.m_fsm = new EmptyTutorFSM();
        }

        public static BasicTutorsFSM GetFSM()
        {
            return s_instance ? s_instance.m_fsm : null;
        }

        public static bool IsComplete(TutorialKeys key)
        {
            return GetSaveData().IsTutorialShown(key);
        }

        /// <summary>
        /// Checks only the FirstStage key.
        /// </summary>
        public static bool AreTutorStagesCompleted()
        {
            return IsComplete(TutorialKeys.FirstStage);
        }

        public static bool IsSkipTutorialsOrKeyCompleted(TutorialKeys key)
        {
            return IsSkipTutorials() || IsComplete(key);
        }

        public static bool IsSkipTutorials()
        {
            return s_skipTutorial;
        }

        /// <summary>
        /// All tutorials shown means skip. If Upgrades is shown but Inventory or VIP is not,
        /// tutorials continue and the checks below are not reached. Otherwise a forced skip wins,
        /// and failing that, tutorials run only when the restart-with-tutorial flag is set. For
        /// example, Upgrades and Inventory shown with VIP not shown gives false.
        /// </summary>
        void UpdateSkipFlag()
        {
            ShownTutorialsSaveData tutorialSettings = DependencyInjector.Resolve<SaveDataProxy>().Get<ShownTutorialsSaveData>();

            if (tutorialSettings.AreAllTutorialsShown())
            {
                s_skipTutorial = true;
                return;
            }

            if (tutorialSettings.IsTutorialShown(TutorialKeys.Upgrades))
            {
                if (!tutorialSettings.IsTutorialShown(TutorialKeys.Inventory))
                {
                    s_skipTutorial = false;
                    return;
                }

                if(!tutorialSettings.IsTutorialShown(TutorialKeys.VIP))
                {
                    s_skipTutorial = false;
                    return;
                }
            }

            if (IsNeedForceSkipTutorial())
            {
                s_skipTutorial = true;
            }
            else
            {
                RestartWithTutorialSaveData tutorialRelaunch = DependencyInjector.Resolve<SaveDataProxy>().Get<RestartWithTutorialSaveData>();
                s_skipTutorial = !tutorialRelaunch.shouldRestartWithTutorial;
            }
        }
        
        private static bool IsNeedForceSkipTutorial()
        {
            // hasRating becomes true only when UpgradeService resolves, car selection data exists,
            // the last selected id is above zero and that car's overall rating is above zero.
            bool hasRating = false;

            UpgradeService upgradeService = DependencyInjector.Resolve<UpgradeService>();
            if (upgradeService != null)
            {
                //EX: проходит первый гоночный этап, тут еще нельзя обновляться.
                SaveDataProxy SaveDataManager = DependencyInjector.Resolve<SaveDataProxy>();
                CarSelectionSaveData carSelectionSaveData = SaveDataManager.Get<CarSelectionSaveData>();
                if (carSelectionSaveData != null)
                {
                    int lastCarSelectedId = carSelectionSaveData.lastCarSelectedId;
                    if (lastCarSelectedId > 0)
                    {
                        int overralRate = upgradeService.GetOveralCarRating(lastCarSelectedId);
                        hasRating = overralRate > 0;
                    }
                }
            }

            // isStageUnlock checks RaceType.Tournament and isTournamentStageUnlock checks
            // RaceType.Ladder, both for id 5000. The Ladder check alone forces a skip; the
            // Tournament check forces one only together with hasRating.
            bool isStageUnlock = !StagesAvailability.IsLocked(5000, (int)RaceType.Tournament);
            bool isTournamentStageUnlock = !StagesAvailability.IsLocked(5000, (int)RaceType.Ladder);
            
            return (isTournamentStageUnlock || (isStageUnlock && hasRating));
        }
    }
}
