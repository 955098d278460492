/*
 * Builds a Google Play purchase verification request and sends it through
 * Protocol.ValidateGooglePurchase, passing the base class's callbacks straight through. The
 * purchase token is pulled out of the receipt in three parse steps. It is then combined with the
 * stored hwLoginToken, the store-specific product id and the transaction id.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using SaveData;
using DI;
using SocialProtocol;
using DB.Globals;

namespace SocialPlatforms.IapVerification
{
  public class GooglePlayIAPVerificator : BaseIAPVerificator
  {
    protected override void ConstructAndSendVerificationRequest(PurchaseEventArgs e, Action<WWW> purchaseVerifiedCallback, 
                                                                Action<Exception> purchaseVerificationFailedCallback)
    {
      SaveDataProxy saveDataProxy = DependencyInjector.Resolve<SaveDataProxy>();
      UserProfileSaveData userProfile = saveDataProxy.Get<UserProfileSaveData>();

      PurchasedProductReceipt googleReceipt = PurchasedProductReceipt.Parse(e.purchasedProduct.receipt);
      var payloadJsonHolder = PurchasedProductPayloadJsonHolder.Parse(googleReceipt.Payload);
      // The receipt wraps a payload, the payload wraps a json string, and that json carries
      // purchaseToken.
      var payloadJson = PurchasedProductJsonPayload.Parse(payloadJsonHolder.json);

      // Only lengths are logged, never the receipt or token contents.
      Debug.LogFormat("[GPV] Rs[{0}]", e.purchasedProduct.receipt.Length);
      Debug.LogFormat("[GPV] Rp[{0}]", googleReceipt.Payload != null ? googleReceipt.Payload.Length : 0);
      Debug.LogFormat("[GPV] Rpt[{0}]", payloadJson.purchaseToken != null ? payloadJson.purchaseToken.Length : 0);

      PurchaseVerificationData data = new PurchaseVerificationData();
      data.hwLoginToken = userProfile.hwLoginToken;
      data.purchaseId = e.purchasedProduct.definition.storeSpecificId;
      data.transactionData = payloadJson.purchaseToken;
      // requestId is filled from the transaction id, whereas the iOS verificator leaves it unset.
      data.requestId = e.purchasedProduct.transactionID;

      Protocol protocol = Protocol.GetProtocol();
      protocol.ValidateGooglePurchase(data, purchaseVerifiedCallback, purchaseVerificationFailedCallback);
    }
  }
}
