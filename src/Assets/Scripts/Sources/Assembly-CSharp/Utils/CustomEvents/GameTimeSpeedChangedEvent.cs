/*
 * Event payload giving a new time scale and the reason it changed.
 */
using DynamicModels;

namespace Utils.CustomEvents
{
	public struct GameTimeSpeedChangedEvent
	{
		public float newTimeScale;

		public RaceTimer.TimeSpeedReason reason;
	}
}
