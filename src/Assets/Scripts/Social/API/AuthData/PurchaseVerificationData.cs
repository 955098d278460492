/*
 * Input for purchase verification: login token, purchase id, transaction data and request id.
 */
namespace SocialProtocol
{
  public class PurchaseVerificationData
  {
    public string hwLoginToken;

    public string purchaseId;
    public string transactionData;
    public string requestId;
  }
}
