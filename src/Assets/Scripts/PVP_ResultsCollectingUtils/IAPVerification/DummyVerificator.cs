/*
 * A verificator whose request step sends nothing, so neither callback given to VerifyPurchase is
 * ever invoked and no result arrives.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using SaveData;
using DI;
using SocialProtocol;

namespace SocialPlatforms.IapVerification
{
  public class DummyVerificator : BaseIAPVerificator
  {
    protected override void ConstructAndSendVerificationRequest(PurchaseEventArgs e, Action<WWW> purchaseVerifiedCallback,
                                                                Action<Exception> purchaseVerificationFailedCallback)
    {
    }
  }
}
