/*
 * Fieldless event struct; its type marks a failed trick by the player's car.
 */
namespace Utils.CustomEvents
{
	public struct PlayerCarTrickFailedEvent
	{
	}
}
