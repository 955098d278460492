/*
 * Builds an App Store purchase verification request from the stored hwLoginToken, the
 * store-specific product id and the receipt payload. It then sends the request through
 * Protocol.ValidateiOSPurchase with the base class's callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using SaveData;
using DI;
using SocialProtocol;

namespace SocialPlatforms.IapVerification
{
  public class IosIAPVerificator : BaseIAPVerificator
  {
    protected override void ConstructAndSendVerificationRequest(PurchaseEventArgs e, Action<WWW> purchaseVerifiedCallback,
                                                                Action<Exception> purchaseVerificationFailedCallback)
    {
      SaveDataProxy saveDataProxy = DependencyInjector.Resolve<SaveDataProxy>();
      UserProfileSaveData userProfile = saveDataProxy.Get<UserProfileSaveData>();
      Protocol protocol = Protocol.GetProtocol();

      PurchasedProductReceipt iOSReceipt = PurchasedProductReceipt.Parse(e.purchasedProduct.receipt);
      
      PurchaseVerificationData data = new PurchaseVerificationData();
      data.hwLoginToken = userProfile.hwLoginToken;
      data.purchaseId = e.purchasedProduct.definition.storeSpecificId;
      // The receipt payload is sent as it is, without further parsing, and requestId is not set.
      data.transactionData = iOSReceipt.Payload;      

      protocol.ValidateiOSPurchase(data, purchaseVerifiedCallback, purchaseVerificationFailedCallback);
    }
  }
}
