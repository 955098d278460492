/*
 * Event payload with a racer car, its position and a flag saying whether it is the player's car.
 */
namespace Utils.CustomEvents
{
	public struct RacerCarDroppedOutEvent
	{
		public int position;

		public RacerCar racerCar;

		public bool isPlayerCar;
	}
}
