/*
 * Event payload naming the tutorial that finished.
 */
namespace Utils.CustomEvents
{
	public struct TutorialFinishEvent
	{
		public string name;
	}
}
