/*
 * Splits a payload string into its inner JSON text and signature using JsonUtility; json stays a
 * raw string.
 */
using UnityEngine;

namespace SocialProtocol
{
  public class PurchasedProductPayloadJsonHolder
  {
    public string json;
    public string signature;

    public static PurchasedProductPayloadJsonHolder Parse(string rawPayloadString)
    {
      return JsonUtility.FromJson<PurchasedProductPayloadJsonHolder>(rawPayloadString);
    }
  }
}
