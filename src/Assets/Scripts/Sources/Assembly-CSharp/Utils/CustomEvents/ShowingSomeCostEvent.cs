/*
 * Event payload with a store item type, a cost value and a sale flag.
 */
using DB.Meta;

namespace Utils.CustomEvents
{
	public struct ShowingSomeCostEvent
	{
		public StoreItemType storeItemType;

		public int costValue;

		public bool availableForSale;
	}
}
