/*
 * Computes the skip cost for the selected car's delivery from that delivery's timer value.
 */
using DynamicModels;

namespace UI.Helpers
{
	public static class DeliverySkips
	{
		public static int CalculateSelectedCarDeliverySkipCost(DynamicModels.CarSelection selection, CarDelivery delivery)
		{
			// currentCarId is nullable, and .Value throws when no car is selected.
			float elapsedSeconds = delivery.GetDeliveryTimer(selection.currentCarId.Value);
			return global::Skips.SkipFunction.CalculateSkipCost(elapsedSeconds);
		}
	}
}
