/*
 * Event struct with no fields, marking that purchases are now available.
 */
namespace Utils.CustomEvents
{
	public struct PurchasesNowAvailable
	{
	}
}
