/*
 * The in-race pause menu. OnActivate injects dependencies, preloads the race preview and shows
 * Restart only when a race meta wrapper is recorded. Escape pushes the resume countdown. Restart
 * replaces this menu with a preview set up for restarting, unless the last-attempt check handles
 * the case first. Exit, if the tutorial allows it, ends a free race at once; any other race first
 * passes the attempt checks and then moves to the world map, possibly queueing the race chain
 * window.
 */
using Races;
using UnityEngine;
using UnityEngine.UI;
using UI.Helpers;
using DI;

public class UIInGameMenuWindowContext : BaseContext
{
    public Button restartButton;

    [Dependency]
    private GameManager m_gameManager;

    public override void OnActivate()
	{
        DependencyInjector.MakeDependenciesInjected(this);

        // Preloads the preview that OnClickRestart may substitute for this menu.
        owner.Preload<UIRacePreviewPanelContext>();

        UIUtils.SetActive(restartButton, RaceContextData.raceMetaWrapper != null);
    }

    public override bool OnEscape()
    {
        // The resume countdown is pushed before the base escape handling runs.
        owner.Push<UIRaceResumeCounterContext>();

        return base.OnEscape();
    }

	public void OnClickSettings()
	{
        owner.HideStackAndPush<UISettingsMenuContext>();
	}

    public void OnClickRestart()
    {
        // A true result from the check ends the restart here.
        if (!RaceExitHelper.CheckLastRaceAttempt(owner))
        {
            // Swaps this menu for the preview and links it to the last race and campaign, set up
            // for a restart.
            UIRacePreviewPanelContext racePreview = owner.SubstitutePush<UIInGameMenuWindowContext, UIRacePreviewPanelContext>();
            racePreview.LinkRestart(RaceContextData.raceMetaWrapper, RaceContextData.lastCampaignId, true);
        }
    }

	public void OnClickExit()
	{
        if (Tutors.TutorialHelper.GetFSM().CanExitRace(owner))
        {
            if (RaceContextData.IsFreeRace())
            {
                // Free races skip the attempt checks: the race ends, the menu closes and any
                // queued resume countdown is removed.
                RaceGameCtx.instance.raceManager.EndRace();
                Back();
                owner.UnsafeRemove<UIRaceResumeCounterContext>();

                return;
            }

            RaceExitHelper.CheckRaceAttemptsAndExecute(owner, () =>
            {
                // if showing special race - don't show campaign window
                if (!RaceContextData.IsLastRaceSpecial())
                {
                    if (Tutors.TutorialHelper.AreTutorStagesCompleted())
                    {
                        GameEvent_ShowRaceChainWindow evt = new GameEvent_ShowRaceChainWindow();
                        evt.Init(-1, RaceContextData.lastCampaignId);
                        GameNotifyManager.instance.AddGameEvent(evt);
                    }
                }

                // Runs only when CheckRaceAttemptsAndExecute invokes this callback.
                RaceGameCtx.instance.raceManager.ForceExitAndChangeState<WorldMapState>();
            });
        }
	}

	public void OnClickControls()
	{
        owner.HideStackAndPush<UISettingsMenuControlsContext>();
    }
}
