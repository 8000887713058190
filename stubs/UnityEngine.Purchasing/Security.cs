// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): no keys are held,
// and the validator accepts only receipts the store stand-in issued, answering their contents.
using System;

namespace UnityEngine.Purchasing.Security
{
    public enum GooglePurchaseState
    {
        Purchased
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }

        string transactionID { get; }

        DateTime purchaseDate { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        private readonly string m_productId;
        private readonly string m_transactionId;
        private readonly DateTime m_purchaseDate;

        internal GooglePlayReceipt(string productId, string transactionId, DateTime purchaseDate, string purchaseToken)
        {
            m_productId = productId;
            m_transactionId = transactionId;
            m_purchaseDate = purchaseDate;
            this.purchaseToken = purchaseToken;
        }

        string IPurchaseReceipt.productID => m_productId;

        string IPurchaseReceipt.transactionID => m_transactionId;

        DateTime IPurchaseReceipt.purchaseDate => m_purchaseDate;

        public string purchaseToken { get; }

        public GooglePurchaseState purchaseState => GooglePurchaseState.Purchased;
    }

    /// <summary>Never issued here: the store stand-in issues Google Play receipts only.</summary>
    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        private AppleInAppPurchaseReceipt()
        {
        }

        string IPurchaseReceipt.productID => null;

        string IPurchaseReceipt.transactionID => null;

        DateTime IPurchaseReceipt.purchaseDate => default;

        public string originalTransactionIdentifier { get; }

        public DateTime subscriptionExpirationDate { get; }

        public DateTime cancellationDate { get; }

        public int quantity { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    /// <summary>Holds no Google Play public key.</summary>
    public static class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    /// <summary>Holds no Apple root certificate.</summary>
    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        /// <summary>Answers the contents of a receipt the store stand-in issued; throws for any other.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            GooglePlayReceipt contents = PurchasingStandIn.IssuedReceipt(unityIAPReceipt);
            if (contents == null)
            {
                throw new IAPSecurityException("The receipt was not issued by this store");
            }
            return new IPurchaseReceipt[] { contents };
        }
    }
}
