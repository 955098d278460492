/*
 * Wraps the IAP manager on the same object as a singleton for the shop: it starts purchases, reads
 * localized price metadata and restores purchases. Awake sets the instance and loads the store
 * metadata; purchases confirmed before any instance exists are queued in a static list and
 * reported to the shop manager in Start. While enabled, it listens for successful purchases to
 * update the store save data, and CreateOldPriceFrom builds a pre-discount price string from a
 * localized one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DB;
using DB.Enums;
using DB.Meta;
using DB.Meta.Json;
using DI;
using GlobalEventSystem;
using ItemAction;
using SaveData;
using SocialProtocol;
using UI.ClientScreens;
using UI.ClientScreens.Shop;
using UnityEngine;
using UnityEngine.Purchasing;
using Utils.CustomEvents;

[RequireComponent(typeof(IAPManager))]
public class PurchaseService : MonoBehaviour
{
    public static PurchaseService instance { get; private set; }

    private IAPManager m_iapManager;
    private List<StoreItemMetaMivatro> m_storeItems;
    bool m_isPurchaseInProgress = false;

    /// <summary>
    /// Static so that confirmations arriving before Awake survive until Start replays them.
    /// </summary>
    static List<string> m_confirmedItems;

    private void Awake()
    {
        DependencyInjector.MakeDependenciesInjected(this);

        m_iapManager = GetComponent<IAPManager>();
        instance = this;

        BaseModel model = DependencyInjector.Resolve<BaseModel>();
        m_storeItems = model.QueryAll<StoreItemMetaMivatro>();
    }

    void Start()
    {
        if (m_confirmedItems != null)
        {
            for (int i = 0; i < m_confirmedItems.Count; i++)
            {
                StoreItemMetaMivatro m = FindStoreItem(m_confirmedItems[i]);
                ShopManager.OnBoughtItem(m);
            }
            // Cleared after replay so each queued confirmation is reported once.
            m_confirmedItems = null;
        }
    }

    void TestOldPrices(int discountPercent)
    {
    }

    void OnEnable()
    {
        GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened += OnPurchaseSuccessful;
    }

    void OnDisable()
    {
        GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened -= OnPurchaseSuccessful;
    }

    public static bool InitiatePurchase(StoreItemMetaMivatro storeItem, Action<StoreItemMetaMivatro> successCallback, Action<StoreItemMetaMivatro> failCallback)
    {
        // With no instance or an uninitialized store, the purchase fails right away through the
        // fail callback.
        if (instance == null || instance.IsStoreOk() == false)
        {
            failCallback.Call(storeItem);
            return false;
        }

        return instance.m_iapManager.InitiatePurchase(storeItem.storeItemId, successCallback, failCallback);
    }

    void OnPurchaseSuccessful(PurchaseSuccessfulEvent e)
    {
        // A Reward entry marks the free-cash video as watched and a real-money cost records a
        // real-money purchase; one entry can trigger both.
        if (e.info.storeItem.itemType == StoreItemType.Reward)
        {
            IapStoreSaveData saveData = SaveDataProxy.GetSaveData<IapStoreSaveData>();
            if (saveData != null)
            {
                saveData.SetCashForFreeVideoHasBeenWatched();
            }
        }

        if (e.info.storeItem.costType == CostType.RealMoney)
        {
            IapStoreSaveData saveData = SaveDataProxy.GetSaveData<IapStoreSaveData>();
            if (saveData != null)
            {
                saveData.OnBuyedForRealMoney();
            }
        }
    }

    public static bool OnConfirmedBought(string storeItemId)
    {
        // Queued confirmations return false; otherwise the result comes from the shop manager.
        if (instance == null)
        {
            if (m_confirmedItems == null)
            {
                m_confirmedItems = new List<string>();
            }
            m_confirmedItems.Add(storeItemId);
        }
        else
        {
            return ShopManager.OnBoughtItem(instance.FindStoreItem(storeItemId));
        }
        return false;
    }

    public bool IsStoreOk()
    {
        return (m_iapManager != null && m_iapManager.IsInitialized() == true);
    }

    public float GetLocalizedPrice(string storeItemId)
    {
        ProductMetadata meta = GetProductMetadata(storeItemId);
        // Returns -1 in place of a price when metadata is unavailable.
        return meta != null ? Convert.ToSingle(meta.localizedPrice) : -1f;
    }

    public string GetLocalizedPriceString(string storeItemId)
    {
        ProductMetadata meta = GetProductMetadata(storeItemId);
        return meta != null ? meta.localizedPriceString : string.Empty;
    }

    public string GetProductCurrencyCode(string storeItemId)
    {
        ProductMetadata meta = GetProductMetadata(storeItemId);
        return meta != null ? meta.isoCurrencyCode : string.Empty;
    }

    public ProductMetadata GetProductMetadata(string storeItemId)
    {
        // Metadata is read only after the IAP manager is initialized; an unknown id also gives
        // null.
        if (IsStoreOk())
        {
            Product product = m_iapManager.FindProduct(storeItemId);
            if (product != null)
            {
                return product.metadata;
            }
        }
        return null;
    }

    public StoreItemMetaMivatro FindStoreItem(string storeItemId)
    {
        StoreItemMetaMivatro storeItem = m_storeItems.Find(target => target.storeItemId == storeItemId);
        return storeItem;
    }

    public StoreItemMetaMivatro FindStoreItem(int id, StoreItemType itemCheckType)
    {
        StoreItemMetaMivatro storeItem = m_storeItems.Find(target => target.id == id);
        return storeItem;
    }

    public static void RestorePurchases(Action<bool> onRestoreProcessComplete)
    {
        if (instance)
        {
            instance.m_iapManager.RestorePurchases(onRestoreProcessComplete);
        }
    }

    public static bool IsRestorePurchaseEnabled()
    {
        return instance != null && instance.m_iapManager.IsRestorePurchaseEnabled();
    }

    public string CreateOldPrice(string storeItemId, int discountPercent)
    {
        string priceString = GetLocalizedPriceString(storeItemId);
        return CreateOldPriceFrom(priceString, discountPercent);
    }

    public static string CreateOldPriceFrom(string priceString, int discountPercent)
    {
        // A zero discount returns the input unchanged.
        if (discountPercent == 0)
        {
            return priceString;
        }

        //first symbol is digit index
        char[] searchArray = new char[] {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};
        //cost value
        int firstIndex = priceString.IndexOfAny(searchArray);
        int lastIndex = priceString.LastIndexOfAny(searchArray);
        // Spans from the first digit to the last, so separators between digits are included; with
        // no digits both indexes are -1 and the string is returned as is below.
        int costCharArrayLength = Mathf.Clamp(lastIndex - firstIndex + 1, 1, priceString.Length);

        if (firstIndex >= 0 && lastIndex >= 0)
        {
            string costValueString = priceString.Substring(firstIndex, costCharArrayLength); //"1,99"

            string delimiter = string.Empty;
            string parseString = PrepareForParse(costValueString, ref delimiter);

            //calc precision
            int precision = 0;
            int comma_index = parseString.IndexOf(".");
            if (comma_index >= 0)
            {
                // Keeps the number of decimals after the point: "1.99" gives precision 2.
                precision = parseString.Length - comma_index - 1;
            }

            //calc old value
            float discountCoeff = (100 - discountPercent) / 100.0f;
            float value = float.Parse(parseString, CultureInfo.InvariantCulture);
            // Divides by the remaining share: 1.99 at 20% off gives 1.99 / 0.8 = 2.4875, which
            // formats with precision 2 as "2.49".
            float oldValue = value / discountCoeff;

            //format back
            string oldPriceValueString = oldValue.ToString("N" + precision, CultureInfo.InvariantCulture);
            // Group separators from the invariant format become spaces, so 1623.75 reads "1
            // 623.75"; then the decimal point takes the original delimiter, so "1,99" in gives
            // "2,49" out.
            oldPriceValueString = oldPriceValueString.Replace(",", " ");
            if (delimiter != string.Empty)
            {
                oldPriceValueString = oldPriceValueString.Replace(",", delimiter);
                oldPriceValueString = oldPriceValueString.Replace(".", delimiter);
            }

            // The old value replaces the digit span in the whole string, keeping currency symbols,
            // so "$1.99" becomes "$2.49".
            string result = priceString.Replace(costValueString, oldPriceValueString);
            return result;
        }

        return priceString;
    }

    /// <summary>
    /// Turns a digit span into invariant form for parsing and reports through delimiter which mark
    /// served as the decimal point.
    /// </summary>
    static string PrepareForParse(string value, ref string delimiter)
    {
        string tests = " ";
        int commacount = 0;
        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            if (c == ',')
            {
                commacount++;
            }
        }

        // One comma together with a point, or several commas, marks commas as group separators to
        // remove; otherwise spaces are removed. For example, "1,299.00" becomes "1299.00".
        if (commacount == 1 && value.Contains(".") || commacount > 1)
        {
            tests = ",";
        }

        while (value.Contains(tests))
        {
            value = value.Replace(tests, string.Empty);
        }

        // A comma left after that is the decimal mark and is swapped for a point, so "1,99" parses
        // as 1.99 with a comma delimiter.
        if (value.Contains(","))
        {
            delimiter = ",";
            value = value.Replace(",", ".");
        }
        else if (value.Contains("."))
        {
            delimiter = ".";
        }

        return value;
    }
}
