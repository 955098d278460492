/*
 * Event payload with the upside-down flag and the progress of the reset.
 */
namespace Utils.CustomEvents
{
	public struct PlayerCarUpsideDownEvent
	{
		public bool upsideDown;

		public float resetProgress;
	}
}
