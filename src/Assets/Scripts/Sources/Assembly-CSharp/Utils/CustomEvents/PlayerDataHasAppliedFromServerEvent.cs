namespace Utils.CustomEvents
{
	public struct PlayerDataHasAppliedFromServerEvent
	{
	}
}
