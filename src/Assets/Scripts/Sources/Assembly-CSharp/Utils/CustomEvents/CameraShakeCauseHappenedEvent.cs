/*
 * Event payload carrying the strength of a camera shake as a float.
 */
namespace Utils.CustomEvents
{
	public struct CameraShakeCauseHappenedEvent
	{
		public float strength;
	}
}
