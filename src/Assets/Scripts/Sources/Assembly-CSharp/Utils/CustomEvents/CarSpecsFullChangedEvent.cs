/*
 * Event payload with full car specs and a flag marking a preview.
 */
using DynamicModels.Details;

namespace Utils.CustomEvents
{
	public struct CarSpecsFullChangedEvent
	{
		public CarSpecs specs;

		public bool isPreview;
	}
}
