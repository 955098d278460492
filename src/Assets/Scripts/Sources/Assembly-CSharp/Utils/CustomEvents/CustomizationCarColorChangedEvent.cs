/*
 * Event payload naming a car by id and its new color string.
 */
namespace Utils.CustomEvents
{
	public struct CustomizationCarColorChangedEvent
	{
		public int carId;

		public string color;
	}
}
