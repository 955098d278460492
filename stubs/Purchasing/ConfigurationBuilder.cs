// Stand-in for Unity IAP's ConfigurationBuilder, IDs, store names, StandardPurchasingModule and UnityPurchasing.Initialize.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule s_instance;

        public static StandardPurchasingModule Instance()
        {
            return s_instance ?? (s_instance = new StandardPurchasingModule());
        }
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> m_ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                m_ids[store] = id;
            }
        }

        internal string Get(string store)
        {
            string id;
            return m_ids.TryGetValue(store, out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_ids.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return m_ids.GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        /// <summary>
        /// The modules are ignored in this stub, unlike Unity IAP, whose builder takes its store
        /// setup from them; AddProduct picks a store-specific ID only for Google Play or, on
        /// iPhone, the Apple App Store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, null);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            if (definitions.Exists(d => d.id == id))
            {
                return this;
            }
            string storeSpecificId = storeIDs != null ? storeIDs.Get(StandInStore.StoreName) : null;
            definitions.Add(new ProductDefinition(id, string.IsNullOrEmpty(storeSpecificId) ? id : storeSpecificId, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // The store answers on a later frame, as the device's billing service does.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore.Initialize(listener, builder.definitions);
        }
    }
}
