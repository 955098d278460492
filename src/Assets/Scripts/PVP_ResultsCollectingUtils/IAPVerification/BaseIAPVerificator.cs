/*
 * Verifies a store purchase with the server in two steps: a subclass builds and sends the request,
 * and the shared OnVerificationResponse parses the reply. VerifyPurchase keeps the caller's
 * callbacks in fields, so a second call before the first reply replaces them. Request failures go
 * straight to the caller's failure callback.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using SocialProtocol;

namespace SocialPlatforms.IapVerification
{
  public abstract class BaseIAPVerificator
  {
    private Action<bool> m_purchaseVerifiedCallback;
    private Action<Exception> m_purchaseVerificationFailedCallback;

    public void VerifyPurchase(PurchaseEventArgs e, Action<bool> purchaseVerifiedCallback, Action<Exception> purchaseVerificationFailedCallback)
    {
      m_purchaseVerifiedCallback = purchaseVerifiedCallback;
      m_purchaseVerificationFailedCallback = purchaseVerificationFailedCallback;

      ConstructAndSendVerificationRequest(e, OnVerificationResponse, m_purchaseVerificationFailedCallback);
    }

    private void OnVerificationResponse(WWW www)
    {
      var response = JsonUtility.FromJson<SocialProtocol.DTO.ServerResponseData<SocialProtocol.DTO.PurchaseVerificationData>>(www.text);
      // With no data in the reply, only a warning is logged and neither callback runs.
      if (response.d != null)
      {
        Debug.Log("[IAPV] Response: " + response.d.result);
        // The boolean from IsSuccessfullOrUnknown is what the success callback receives.
        bool isVerificationOk = response.d.IsSuccessfullOrUnknown();
        m_purchaseVerifiedCallback.Call<bool>(isVerificationOk);
      }
      else
      {
        Debug.LogWarning("[IAPV] Response is null");
      }
    }

    protected abstract void ConstructAndSendVerificationRequest(PurchaseEventArgs e, Action<WWW> purchaseVerifiedCallback,
                                                          Action<Exception> purchaseVerificationFailedCallback);
  }
}
