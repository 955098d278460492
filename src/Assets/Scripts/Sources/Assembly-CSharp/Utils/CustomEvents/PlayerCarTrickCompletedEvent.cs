/*
 * Event payload carrying trick info for a trick the player completed.
 */
namespace Utils.CustomEvents
{
	public struct PlayerCarTrickCompletedEvent
	{
		public TrickDetector.TrickInfo info;
	}
}
