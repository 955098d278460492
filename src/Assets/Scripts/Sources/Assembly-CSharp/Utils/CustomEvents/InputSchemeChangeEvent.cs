/*
 * Event struct with no fields, marking a change of input scheme.
 */
namespace Utils.CustomEvents
{
	public struct InputSchemeChangeEvent
	{
	}
}
