/*
 * Runs the pre-race countdown. OnEnter pushes the countdown panel, gives racer cars to cutscene
 * control except in Drag stages, hides input and activates the race camera. It then plays the
 * intro cutscene, if there is one, and changes to RacePlayState when it ends; otherwise it changes
 * one frame later. OnExit pops the panel and raises CountdownEndsEvent.
 */
using Timeline;

public sealed class RaceStartState : BaseState
{
    public RaceStartState()
    {
    }

    public override void OnEnter()
    {
        base.OnEnter();
        RaceGameCtx ctx = RaceGameCtx.instance;
        ctx.contextOwner.Push<UIStartCountdownPanelContext>();
        var isDrag = RaceContextData.lastStageType == DB.Meta.StageType.Drag;
        // Drag stages leave the racer cars under their normal control.
        if (!isDrag)
	        ctx.carsManager.ForRacerCars(racerCar => { CarUtils.SetControlForCutScene(racerCar.baseCar); });
        UIInputControl.Show(false);

	    CameraSwitch.instance.ActivateRaceCamera();

        if (ctx.cutsceneManager != null)
        {
            CameraSwitch.instance.UpdateView(true);
            ctx.cutsceneManager.PlayIntro(ctx.playerCar.baseCar.cachedTransform, () =>
	        {
		        ChangeToRacePlayState();
                CameraSwitch.instance.UpdateView(false);
	        });
        }
        else
        {
            // Without a cutscene, the change waits one frame, so it does not happen inside
            // OnEnter.
            StartCoroutine(DelayedChangeToRacePlayState());
        }
    }

    public override void OnExit()
    {
        base.OnExit();
        RaceGameCtx ctx = RaceGameCtx.instance;
        // This Pop pairs with the countdown panel pushed in OnEnter.
        ctx.contextOwner.Pop();
        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.CountdownEndsEvent>.Raise();
    }

    private System.Collections.IEnumerator DelayedChangeToRacePlayState()
    {
        yield return null;
        ChangeToRacePlayState();
    }

    private void ChangeToRacePlayState()
    {
        States.Change<RacePlayState>();
    }
}
