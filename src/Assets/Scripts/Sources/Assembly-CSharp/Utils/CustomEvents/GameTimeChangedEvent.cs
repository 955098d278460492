/*
 * Event payload giving an amount of race time in seconds and its reason.
 */
using DynamicModels;

namespace Utils.CustomEvents
{
	public struct GameTimeChangedEvent
	{
		public float amountSec;

		public RaceTimer.TimeChangeReason reason;
	}
}
