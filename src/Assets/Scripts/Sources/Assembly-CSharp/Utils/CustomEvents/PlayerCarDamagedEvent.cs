/*
 * Event struct with no fields, marking damage to the player's car.
 */
namespace Utils.CustomEvents
{
	public struct PlayerCarDamagedEvent
	{
	}
}
