/*
 * Active race state. On enter it pushes the race UI contexts, sets control types, starts the race
 * and subscribes to RaceEndedEvent, changing to RaceEndState only while current. The handler is
 * removed on exit, so entering again does not stack subscriptions.
 */
using DB.Meta;
using GlobalEventSystem;
using Utils.CustomEvents;

public sealed class RacePlayState : BaseState
{
	public RacePlayState()
	{
	}

	public override void OnEnter()
	{
		base.OnEnter();
		RaceGameCtx ctx = RaceGameCtx.instance;

		ctx.contextOwner.Push<UITutorialEventListenerContext>();
		ctx.contextOwner.Push<UIRaceWindowContext>();
		if (RaceContextData.IsFreeRace())
			ctx.contextOwner.Push<UIFreeRaceContext>();

		// Outside drag races each racer gets player or rival control; drag races skip this and get
		// the countdown context instead.
		if (RaceContextData.lastStageType != StageType.Drag)
		{
			ctx.carsManager.ForRacerCars(racerCar =>
			{
				var controlType = RaceGameCtx.IsPlayerCar(racerCar) ? RaceCarControlType.AsPlayer : RaceCarControlType.AsRival;
				racerCar.baseCar.SetControlType(controlType);
			});
		}

		if (RaceContextData.lastStageType == StageType.Drag)
			ctx.contextOwner.Push<UIRaceCountDown>();

		GlobalEventSystem<RaceEndedEvent>.EventHappened += OnRaceEnded;
		ctx.raceManager.StartRace();
	}

	public override void OnExit()
	{
		base.OnExit();
		GlobalEventSystem<RaceEndedEvent>.EventHappened -= OnRaceEnded;
	}

	private void OnRaceEnded(RaceEndedEvent e)
	{
		if (isCurrent)
			States.Change<RaceEndState>();
	}
}
