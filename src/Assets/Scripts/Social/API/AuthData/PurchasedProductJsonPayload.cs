/*
 * Receipt payload fields (package, product, time, state, token), filled from a JSON string by
 * Unity's JsonUtility.
 */
using UnityEngine;

namespace SocialProtocol
{
  public class PurchasedProductJsonPayload
  {
    public string packageName;
    public string productId;
    public string purchaseTime;
    public string purchaseState;
    public string purchaseToken;

    /// <summary>
    /// JSON keys are matched to the public fields by their exact names.
    /// </summary>
    public static PurchasedProductJsonPayload Parse(string rawJsonPayloadString)
    {
      return JsonUtility.FromJson<PurchasedProductJsonPayload>(rawJsonPayloadString);
    }
  }
}
