/*
 * Race results screen: on enter it pushes the detailed results and the top garage row, then raises
 * GameStateViewReadyEvent with this state's type.
 */
using UI.Context;

public sealed class RaceResultState : BaseGameState
{
	public RaceResultState()
	{
	}

	public override void OnEnter()
	{
		base.OnEnter();

		contextOwner.Push<UIRaceResultsDetailed>();
		contextOwner.Push<UITopGarageRowContext>();

		var evt = default(Utils.CustomEvents.GameStateViewReadyEvent);
		evt.stateType = GetType();
		GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.GameStateViewReadyEvent>.Raise(evt);
	}
}
