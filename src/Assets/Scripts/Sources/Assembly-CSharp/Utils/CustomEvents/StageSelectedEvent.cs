/*
 * Event payload carrying the meta wrapper of the selected stage.
 */
using UI.Helpers.Wrappers;

namespace Utils.CustomEvents
{
	public struct StageSelectedEvent
	{
		public IRaceMetaWrapper stageMeta;
	}
}
