/*
 * Parses a store receipt string into Store, TransactionID and Payload with JsonUtility; the JSON
 * keys must match these capitalised names exactly.
 */
using UnityEngine;

namespace SocialProtocol
{
  public class PurchasedProductReceipt
  {
    public string Store;
    public string TransactionID;
    public string Payload;

    public static PurchasedProductReceipt Parse(string originalString)
    {
      return JsonUtility.FromJson<PurchasedProductReceipt>(originalString);
    }
  }
}
