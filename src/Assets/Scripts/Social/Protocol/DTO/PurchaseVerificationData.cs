/*
 * Server reply to purchase verification; IsSuccessfullOrUnknown is true only for the exact strings
 * "GOOD" or "UNKNOWN", and false for null.
 */
namespace SocialProtocol.DTO
{
  [System.Serializable]
  public class PurchaseVerificationData
  {
    public string _type;
    public string result;

    public bool IsSuccessfullOrUnknown()
    {
      return result == "GOOD" ||
             result == "UNKNOWN";
    }
  }
}
