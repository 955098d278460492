/*
 * Fieldless event struct, raised by GarageGUIState after its panels are pushed.
 */
namespace Utils.CustomEvents
{
	public struct GarageEnteredEvent
	{
	}
}
