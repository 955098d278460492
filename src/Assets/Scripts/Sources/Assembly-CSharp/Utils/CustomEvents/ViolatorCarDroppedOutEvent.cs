/*
 * Event payload with a violator's racer car and how it dropped out.
 */
using Races;

namespace Utils.CustomEvents
{
	public struct ViolatorCarDroppedOutEvent
	{
		public RacerCar racerCar;

		public CarDroppedOutType carDroppedOutType;
	}
}
