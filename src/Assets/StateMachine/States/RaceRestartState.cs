/// <summary>
/// Raises GameStateViewReadyEvent with its own type, then asks for LoadRaceState; that change is
/// queued until this one finishes.
/// </summary>
public sealed class RaceRestartState : BaseState
{
	public RaceRestartState()
	{
	}

	public override void OnEnter()
	{
		base.OnEnter();

		var evt = default(Utils.CustomEvents.GameStateViewReadyEvent);
		evt.stateType = GetType();
		GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.GameStateViewReadyEvent>.Raise(evt);

		States.State<LoadRaceState>().LoadRace();
	}
}
