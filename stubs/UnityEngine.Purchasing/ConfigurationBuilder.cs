// Stand-in for Unity IAP's configuration (UnityEngine.Purchasing.ConfigurationBuilder,
// StandardPurchasingModule): the list of product ids the store is to sell.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule : IPurchasingModule
    {
        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        private ConfigurationBuilder()
        {
        }

        internal List<string> ProductIds { get; } = new List<string>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// Drops the type, which Unity IAP keeps in the product definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!ProductIds.Contains(id))
            {
                ProductIds.Add(id);
            }
            return this;
        }
    }
}
