// Control surface of the Unity IAP stand-in: a test's own grant of a purchase, and the receipts the
// store issued (the only ones the receipt validator accepts).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    public static class PurchasingStandIn
    {
        private static readonly HashSet<string> s_granted = new HashSet<string>();
        private static readonly Dictionary<string, GooglePlayReceipt> s_issued = new Dictionary<string, GooglePlayReceipt>();
        private static int s_transactions;

        /// <summary>Lets the next purchase of this product be paid instead of declined.</summary>
        public static void GrantNextPurchase(string productId)
        {
            s_granted.Add(productId);
        }

        /// <summary>Hands the game a paid purchase of this product now, with a receipt, as the store would.</summary>
        public static void CompletePurchase(string productId)
        {
            Product product = Store?.products.WithID(productId);
            if (product == null)
            {
                throw new InvalidOperationException("The store is not initialised or does not sell " + productId);
            }
            Store.Deliver(product);
        }

        /// <summary>The store made by the last UnityPurchasing.Initialize.</summary>
        internal static StandInStore Store { get; set; }

        internal static bool TakeGrant(string productId)
        {
            return s_granted.Remove(productId);
        }

        internal static string IssueReceipt(string productId)
        {
            s_transactions++;
            var contents = new GooglePlayReceipt(productId, "standin.transaction." + s_transactions, DateTime.UtcNow,
                "standin.token." + s_transactions);
            string receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"standin.transaction." + s_transactions +
                "\",\"ProductID\":\"" + productId + "\"}";
            s_issued[receipt] = contents;
            return receipt;
        }

        /// <summary>The contents of a receipt this store issued; null for any other string.</summary>
        internal static GooglePlayReceipt IssuedReceipt(string receipt)
        {
            return receipt != null && s_issued.TryGetValue(receipt, out GooglePlayReceipt contents) ? contents : null;
        }

        [ModuleInitializer]
        internal static void RegisterReset()
        {
            EngineDriver.OnReset += () =>
            {
                s_granted.Clear();
                s_issued.Clear();
                s_transactions = 0;
                Store = null;
            };
        }
    }
}
