/*
 * Event payload naming, by id, the car whose upgrades are shown.
 */
namespace Utils.CustomEvents
{
	public struct ShowingCarUpgradesEvent
	{
		public int carId;
	}
}
