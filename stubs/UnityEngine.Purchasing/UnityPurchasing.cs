// Stand-in for Unity IAP's store (UnityEngine.Purchasing.UnityPurchasing): initialises at once with
// the builder's products; every purchase is declined (unpaid) unless PurchasingStandIn granted it.
using System;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.ProductIds.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var store = new StandInStore(listener, new ProductCollection(builder.ProductIds.Select(id => new Product(id)).ToArray()));
            PurchasingStandIn.Store = store;
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The store controller and its extensions (an Apple extension that restores nothing).</summary>
    internal sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener m_listener;

        internal StandInStore(IStoreListener listener, ProductCollection products)
        {
            m_listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            if (PurchasingStandIn.TakeGrant(product.definition.id))
            {
                Deliver(product);
            }
            else
            {
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        /// <summary>Hands the listener a paid purchase of the product with a fresh receipt.</summary>
        internal void Deliver(Product product)
        {
            product.receipt = PurchasingStandIn.IssueReceipt(product.definition.id);
            m_listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T extension ? extension : default;
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            callback?.Invoke(false);
        }
    }
}
