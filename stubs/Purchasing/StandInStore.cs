// Stand-in for the device's billing service behind Unity IAP (Google Play on Android). It knows the products listed in
// Resources/IAPProductCatalog.json (id, price, currency, title) and answers on a later frame, as billing does. Nobody pays
// here: every purchase is declined (PaymentDeclined). Only a test may make the store pay, by calling PayForTests(true).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;

[assembly: InternalsVisibleTo("Tests")]

namespace UnityEngine.Purchasing
{
    internal sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private const string CatalogPath = "IAPProductCatalog";
        private static readonly JsonSerializerOptions s_receiptJson = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private sealed class CatalogEntry
        {
            public string id { get; set; }
            public string price { get; set; }
            public string currency { get; set; }
            public string title { get; set; }
            public string description { get; set; }
        }

        private sealed class Catalog
        {
            public List<CatalogEntry> products { get; set; }
        }

        private static bool s_paysForTests;
        private static readonly List<Product> s_unconfirmed = new List<Product>();
        private static readonly List<string> s_ownedNonConsumables = new List<string>();

        private readonly IStoreListener m_listener;
        private readonly ProductCollection m_products;
        private Product m_purchasing;

        internal static string StoreName
        {
            get { return Application.platform == RuntimePlatform.IPhonePlayer ? AppleAppStore.Name : GooglePlay.Name; }
        }

        // Test hook: only a test's own call makes the store take payment. Nothing in the game or the start calls it.
        internal static void PayForTests(bool pay)
        {
            s_paysForTests = pay;
        }

        private StandInStore(IStoreListener listener, List<Product> products)
        {
            m_listener = listener;
            m_products = new ProductCollection(products);
        }

        internal static void Initialize(IStoreListener listener, List<ProductDefinition> definitions)
        {
            Dictionary<string, CatalogEntry> catalog = LoadCatalog();
            var products = new List<Product>();
            foreach (ProductDefinition definition in definitions)
            {
                CatalogEntry entry;
                if (catalog.TryGetValue(definition.storeSpecificId, out entry) || catalog.TryGetValue(definition.id, out entry))
                {
                    products.Add(new Product(definition, MakeMetadata(entry), true));
                }
                else
                {
                    products.Add(new Product(definition, new ProductMetadata(string.Empty, string.Empty, string.Empty, string.Empty, 0m), false));
                }
            }

            var store = new StandInStore(listener, products);
            Engine.RunNextFrame(() =>
            {
                if (!products.Exists(p => p.availableToPurchase))
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                listener.OnInitialized(store, store);
                // Purchases paid but not yet confirmed by the game are delivered again, as billing does at start.
                foreach (Product paid in s_unconfirmed.ToArray())
                {
                    Product product = store.m_products.WithID(paid.definition.id);
                    if (product != null)
                    {
                        product.receipt = paid.receipt;
                        product.transactionID = paid.transactionID;
                        store.Deliver(product);
                    }
                }
            });
        }

        public ProductCollection products { get { return m_products; } }

        public void InitiatePurchase(Product product)
        {
            if (product == null)
            {
                return;
            }
            if (m_purchasing != null)
            {
                Engine.RunNextFrame(() => m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                return;
            }
            if (!product.availableToPurchase || m_products.WithID(product.definition.id) != product)
            {
                Engine.RunNextFrame(() => m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                return;
            }

            m_purchasing = product;
            Engine.RunNextFrame(() =>
            {
                m_purchasing = null;
                if (!s_paysForTests)
                {
                    Debug.Log("[Billing] " + product.definition.storeSpecificId + ": payment declined");
                    m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }

                product.transactionID = "GPA." + Guid.NewGuid().ToString("N");
                product.receipt = MakeReceipt(product);
                if (product.definition.type == ProductType.NonConsumable && !s_ownedNonConsumables.Contains(product.definition.id))
                {
                    s_ownedNonConsumables.Add(product.definition.id);
                }
                s_unconfirmed.Add(product);
                Deliver(product);
            });
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null)
            {
                s_unconfirmed.RemoveAll(p => p.transactionID == product.transactionID);
            }
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            if (this is T)
            {
                return (T)(object)this;
            }
            return default(T);
        }

        /// <summary>
        /// Only non-consumables bought through this class whose Product in this collection already
        /// holds a receipt are delivered again, so after a fresh Initialize only purchases
        /// redelivered as unconfirmed qualify, and the callback always gets true; Apple's restore
        /// instead reports every non-consumable the account owns.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            Engine.RunNextFrame(() =>
            {
                foreach (string id in s_ownedNonConsumables.ToArray())
                {
                    Product product = m_products.WithID(id);
                    if (product != null && product.hasReceipt)
                    {
                        Deliver(product);
                    }
                }
                if (callback != null)
                {
                    callback(true);
                }
            });
        }

        private void Deliver(Product product)
        {
            PurchaseProcessingResult result = m_listener.ProcessPurchase(new PurchaseEventArgs(product));
            if (result == PurchaseProcessingResult.Complete)
            {
                ConfirmPendingPurchase(product);
            }
        }

        private static string MakeReceipt(Product product)
        {
            string json = JsonSerializer.Serialize(new
            {
                orderId = product.transactionID,
                packageName = Application.identifier,
                productId = product.definition.storeSpecificId,
                purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                purchaseState = 0,
                purchaseToken = Guid.NewGuid().ToString("N")
            }, s_receiptJson);
            // No signing key exists here: the signature stays empty, so nothing can pass for a signed purchase.
            string payload = JsonSerializer.Serialize(new { json = json, signature = string.Empty }, s_receiptJson);
            return JsonSerializer.Serialize(new { Store = StoreName, TransactionID = product.transactionID, Payload = payload }, s_receiptJson);
        }

        /// <summary>
        /// The price string is built here, not taken from a store as in Unity IAP, where it comes
        /// localized: an unreadable price becomes 0, a missing currency means USD, USD shows as "$"
        /// plus the amount, and any other currency shows as the amount, a space and the code,
        /// always with two decimals in invariant digits.
        /// </summary>
        private static ProductMetadata MakeMetadata(CatalogEntry entry)
        {
            decimal price;
            decimal.TryParse(entry.price, NumberStyles.Number, CultureInfo.InvariantCulture, out price);
            string currency = string.IsNullOrEmpty(entry.currency) ? "USD" : entry.currency;
            string amount = price.ToString("0.00", CultureInfo.InvariantCulture);
            string priceString = currency == "USD" ? "$" + amount : amount + " " + currency;
            return new ProductMetadata(priceString, entry.title ?? string.Empty, entry.description ?? string.Empty, currency, price);
        }

        private static Dictionary<string, CatalogEntry> LoadCatalog()
        {
            var result = new Dictionary<string, CatalogEntry>();
            TextAsset asset = Resources.Load<TextAsset>(CatalogPath);
            if (asset == null || string.IsNullOrEmpty(asset.text))
            {
                Debug.LogWarning("[Billing] No product catalog (Resources/" + CatalogPath + ".json): no product is sold");
                return result;
            }
            Catalog catalog = JsonSerializer.Deserialize<Catalog>(asset.text);
            if (catalog != null && catalog.products != null)
            {
                foreach (CatalogEntry entry in catalog.products)
                {
                    if (!string.IsNullOrEmpty(entry.id))
                    {
                        result[entry.id] = entry;
                    }
                }
            }
            return result;
        }
    }
}
