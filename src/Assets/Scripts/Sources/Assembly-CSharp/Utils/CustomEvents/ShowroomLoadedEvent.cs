/*
 * Fieldless event struct; its type marks that the showroom has loaded.
 */
namespace Utils.CustomEvents
{
	public struct ShowroomLoadedEvent
	{
	}
}
