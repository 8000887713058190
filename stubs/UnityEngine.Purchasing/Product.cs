// Stand-in for Unity IAP's products (UnityEngine.Purchasing.Product, ProductMetadata,
// ProductDefinition, ProductCollection, PurchaseEventArgs). Store metadata is neutral: the title is
// the product id and there is no price.
using System.Linq;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; }

        public string storeSpecificId => id;
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string title)
        {
            localizedTitle = title;
        }

        public string localizedTitle { get; }

        public string localizedDescription => string.Empty;

        public string localizedPriceString => "-";

        public decimal localizedPrice => 0m;

        /// <summary>"XXX", the ISO 4217 code for no currency.</summary>
        public string isoCurrencyCode => "XXX";
    }

    public class Product
    {
        internal Product(string id)
        {
            definition = new ProductDefinition(id);
            metadata = new ProductMetadata(id);
        }

        public ProductDefinition definition { get; }

        public ProductMetadata metadata { get; }

        public bool availableToPurchase => true;

        /// <summary>The receipt of the last purchase the store handed over; null before any.</summary>
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; }

        /// <summary>The product with this id; null when the store has none.</summary>
        public Product WithID(string id)
        {
            return all.FirstOrDefault(product => product.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }
}
