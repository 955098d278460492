/*
 * Fieldless event struct whose type alone signals that every cop is deactivated.
 */
namespace Utils.CustomEvents
{
	public struct AllCopsDeactivatedEvent
	{
	}
}
