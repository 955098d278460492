/// <summary>
/// On enter, reloads the race by changing to LoadRaceState.
/// </summary>
public sealed class RaceReloadState : BaseState
{
	public RaceReloadState()
	{
	}

	public override void OnEnter()
	{
		base.OnEnter();
		States.State<LoadRaceState>().LoadRace();
	}
}
