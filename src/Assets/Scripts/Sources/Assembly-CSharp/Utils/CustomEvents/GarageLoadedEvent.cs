/*
 * Fieldless event struct, raised by GarageGUIState first thing in OnEnter.
 */
namespace Utils.CustomEvents
{
	public struct GarageLoadedEvent
	{
	}
}
