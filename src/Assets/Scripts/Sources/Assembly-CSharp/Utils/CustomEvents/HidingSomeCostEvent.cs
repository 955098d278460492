/*
 * Fieldless event struct; its type signals that a shown cost is being hidden.
 */
namespace Utils.CustomEvents
{
	public struct HidingSomeCostEvent
	{
	}
}
