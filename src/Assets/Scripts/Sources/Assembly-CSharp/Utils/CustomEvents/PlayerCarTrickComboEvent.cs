/*
 * Event payload carrying trick info for a combo by the player's car.
 */
namespace Utils.CustomEvents
{
	public struct PlayerCarTrickComboEvent
	{
		public TrickDetector.TrickInfo info;
	}
}
