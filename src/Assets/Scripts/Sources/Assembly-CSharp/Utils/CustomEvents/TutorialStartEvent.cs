/*
 * Event payload naming the tutorial that started.
 */
namespace Utils.CustomEvents
{
	public struct TutorialStartEvent
	{
		public string name;
	}
}
