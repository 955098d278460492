/*
 * Wraps Unity IAP. On Start it registers every real-money store item from the meta model as a
 * product, with optional Google Play and App Store ids, and initializes purchasing with itself as
 * the listener. Only one purchase runs at a time: its item id and callbacks are kept until the
 * store reports a failure or the server verificator answers. On success the pending purchase is
 * confirmed, then the matching callback gets the item's meta. The last error is kept in static
 * lastErrorCode and lastErrorString, and the last processed receipt in lastBlob.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using GlobalEventSystem;
using SocialPlatforms.IapVerification;
using UnityEngine;
using UnityEngine.Purchasing;
using Utils.CustomEvents;

public class IAPManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Each code's number appears in the warning log written by SetError.
    /// </summary>
    public enum ErrorCode
    {
        NoError = 0,
        NotInitialized = 1,
        InitializationFailed = 2,
        ProductNotFound = 3,
        ProductNotAvailable = 4,
        PurchaseInProgress = 5,
        PurchaseFailed = 6,
        VerificationFailed = 7,
        VerificationError = 8,
        RestoreFailed = 9,
    }

    /// <summary>
    /// Static, so these hold the last outcome across instances; NoError leaves a null message.
    /// </summary>
    public static string lastErrorString { get; private set; }
    public static ErrorCode lastErrorCode { get; private set; }
    public static string lastBlob { get; private set; }

    private IStoreController m_storeController;
    private IExtensionProvider m_storeExtensions;
    private List<StoreItemMetaMivatro> m_storeItems;
    /// <summary>
    /// Blocks a second initialization while the store has not answered yet.
    /// </summary>
    private bool m_isInitializing;

    /// <summary>
    /// Non-null while a purchase awaits its result; this is what makes InitiatePurchase refuse a
    /// second one.
    /// </summary>
    private string m_purchasingStoreItemId;
    private Action<StoreItemMetaMivatro> m_successCallback;
    private Action<StoreItemMetaMivatro> m_failCallback;

    private void Start()
    {
        InitializePurchasing();
    }

    private void InitializePurchasing()
    {
        if (IsInitialized() || m_isInitializing)
        {
            return;
        }

        BaseModel model = DependencyInjector.Resolve<BaseModel>();
        // Without a model no products are registered.
        m_storeItems = model != null ? model.QueryAll<StoreItemMetaMivatro>() : new List<StoreItemMetaMivatro>();

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (StoreItemMetaMivatro storeItem in m_storeItems)
        {
            // Items not paid with real money, and items without a store id, are not sold through
            // the store.
            if (storeItem.costType != CostType.RealMoney || storeItem.storeItemId.IsNullOrEmtpy())
            {
                continue;
            }

            IDs storeIds = new IDs();
            if (!storeItem.overrideGPId.IsNullOrEmtpy())
            {
                // Store-specific ids are added only when set; a store without one uses
                // storeItemId.
                storeIds.Add(storeItem.overrideGPId, GooglePlay.Name);
            }
            if (!storeItem.overrideIOSId.IsNullOrEmtpy())
            {
                storeIds.Add(storeItem.overrideIOSId, AppleAppStore.Name);
            }

            // One-time offers are non-consumable, so the store keeps them owned; all other items
            // are consumable.
            ProductType productType = storeItem.isOneTimerOffer ? ProductType.NonConsumable : ProductType.Consumable;
            builder.AddProduct(storeItem.storeItemId, productType, storeIds);
        }

        // Cleared again by OnInitialized or OnInitializeFailed.
        m_isInitializing = true;
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        // Both are set together, in OnInitialized.
        return m_storeController != null && m_storeExtensions != null;
    }

    public Product FindProduct(string storeItemId)
    {
        if (!IsInitialized() || storeItemId.IsNullOrEmtpy())
        {
            return null;
        }
        // WithID gives null for an id the store does not know, which InitiatePurchase reports as
        // ProductNotFound.
        return m_storeController.products.WithID(storeItemId);
    }

    public bool InitiatePurchase(string storeItemId, Action<StoreItemMetaMivatro> successCallback, Action<StoreItemMetaMivatro> failCallback)
    {
        if (!IsInitialized())
        {
            SetError(ErrorCode.NotInitialized, "Store is not initialized");
            return false;
        }

        if (m_purchasingStoreItemId != null)
        {
            SetError(ErrorCode.PurchaseInProgress, "Another purchase is in progress: " + m_purchasingStoreItemId);
            return false;
        }

        Product product = FindProduct(storeItemId);
        if (product == null)
        {
            SetError(ErrorCode.ProductNotFound, "Product not found: " + storeItemId);
            return false;
        }

        if (!product.availableToPurchase)
        {
            SetError(ErrorCode.ProductNotAvailable, "Product is not available: " + storeItemId);
            return false;
        }

        // Clears the previous error and receipt, so they describe only this purchase.
        SetError(ErrorCode.NoError, null);
        lastBlob = null;

        // The state is stored before the store is asked, because its answer comes back through
        // ProcessPurchase or OnPurchaseFailed.
        m_purchasingStoreItemId = storeItemId;
        m_successCallback = successCallback;
        m_failCallback = failCallback;

        Debug.Log("[IAP] Purchase: " + product.definition.id);
        m_storeController.InitiatePurchase(product);
        return true;
    }

    public void RestorePurchases(Action<bool> onRestoreProcessComplete)
    {
        if (!IsInitialized())
        {
            SetError(ErrorCode.NotInitialized, "Store is not initialized");
            onRestoreProcessComplete.Call(false);
            return;
        }

        if (!IsRestorePurchaseEnabled())
        {
            // Google Play returns the owned products by itself when the store initializes
            onRestoreProcessComplete.Call(true);
            return;
        }

        // Apple's restore replays owned purchases through ProcessPurchase; with no purchase
        // waiting, FinishPurchase calls no callback for them.
        IAppleExtensions apple = m_storeExtensions.GetExtension<IAppleExtensions>();
        apple.RestoreTransactions(result =>
        {
            Debug.Log("[IAP] Restore: " + result);
            if (!result)
            {
                SetError(ErrorCode.RestoreFailed, "Restore purchases failed");
            }
            onRestoreProcessComplete.Call(result);
        });
    }

    public bool IsRestorePurchaseEnabled()
    {
        // Restore runs only on iOS and macOS players.
        return Application.platform == RuntimePlatform.IPhonePlayer
            || Application.platform == RuntimePlatform.OSXPlayer;
    }

    #region IStoreListener

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("[IAP] Initialized");
        m_isInitializing = false;
        m_storeController = controller;
        m_storeExtensions = extensions;

        // Raised after the controller and extensions are stored, so listeners can buy at once.
        GlobalEventSystem<PurchasesNowAvailable>.Raise(new PurchasesNowAvailable());
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        m_isInitializing = false;
        SetError(ErrorCode.InitializationFailed, "Store initialization failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Product product = e.purchasedProduct;
        string storeItemId = product.definition.id;
        // Stored before verification, so it can be read even when verification fails.
        lastBlob = product.receipt;

        Debug.Log("[IAP] Verify: " + storeItemId);

        BaseIAPVerificator verificator = VerificatorFactory.GetIAPVerificator();
        // The verificator answers through one of these two callbacks, and both end in
        // FinishPurchase.
        verificator.VerifyPurchase(
            e,
            isVerified => OnPurchaseVerified(product, isVerified),
            exception => OnPurchaseVerificationError(product, exception));

        // the purchase is confirmed only when the server has accepted it
        return PurchaseProcessingResult.Pending;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // When the store passes no product, the waiting item id is used so its fail callback still
        // runs.
        string storeItemId = product != null ? product.definition.id : m_purchasingStoreItemId;
        SetError(ErrorCode.PurchaseFailed, "Purchase failed: " + failureReason);
        FinishPurchase(storeItemId, false);
    }

    #endregion

    private void OnPurchaseVerified(Product product, bool isVerified)
    {
        Statistics.OnIAPResponse(isVerified);

        string storeItemId = product.definition.id;
        // A rejected purchase is never confirmed, so the store keeps it pending.
        if (!isVerified)
        {
            SetError(ErrorCode.VerificationFailed, "Purchase is not verified: " + storeItemId);
            FinishPurchase(storeItemId, false);
            return;
        }

        Debug.Log("[IAP] Confirmed: " + storeItemId);
        // Confirms with the store first, then PurchaseService gets the item id, and the waiting
        // callback runs last.
        m_storeController.ConfirmPendingPurchase(product);
        PurchaseService.OnConfirmedBought(storeItemId);
        FinishPurchase(storeItemId, true);
    }

    private void OnPurchaseVerificationError(Product product, Exception exception)
    {
        Statistics.OnIAPException();
        SetError(ErrorCode.VerificationError, exception != null ? exception.Message : "Verification error");
        // A verification error likewise leaves the purchase unconfirmed.
        FinishPurchase(product.definition.id, false);
    }

    private void FinishPurchase(string storeItemId, bool success)
    {
        // a purchase restored or delivered again by the store has no one waiting for it
        if (m_purchasingStoreItemId == null || m_purchasingStoreItemId != storeItemId)
        {
            return;
        }

        // The callback is picked and the state cleared before it is called, so the callback can
        // start a new purchase.
        Action<StoreItemMetaMivatro> callback = success ? m_successCallback : m_failCallback;
        m_purchasingStoreItemId = null;
        m_successCallback = null;
        m_failCallback = null;

        callback.Call(FindStoreItem(storeItemId));
    }

    private StoreItemMetaMivatro FindStoreItem(string storeItemId)
    {
        // Matches on storeItemId, the generic product id the item was registered under; null if
        // the item is not in the list.
        return m_storeItems != null ? m_storeItems.Find(item => item.storeItemId == storeItemId) : null;
    }

    private static void SetError(ErrorCode code, string message)
    {
        lastErrorCode = code;
        lastErrorString = message;
        if (code != ErrorCode.NoError)
        {
            Debug.LogWarning("[IAP] " + message + " [" + (int)code + "]");
        }
    }
}
