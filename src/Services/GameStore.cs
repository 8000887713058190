using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Balancity.Services
{
/// <summary>
/// Unity IAP listener for consumable offers. Init moves from NotInitialized to Initializing, then
/// to Ready or InitializationFailed. Purchases move from None to Purchasing, then to
/// PurchaseSucceed or PurchaseFailed, one purchase at a time.
/// </summary>
public class GameStore : IStoreListener
{

    public enum EState
    {
        NotInitialized,
        Initializing,
        Ready,
        InitializationFailed
    }
    /// <summary>
    /// These are static and shared by all instances, while the state fields are per instance. They
    /// are set only in OnInitialized.
    /// </summary>
    private static IStoreController s_storeController;          // The Unity Purchasing system.
    private static IExtensionProvider s_storeExtensionProvider; // The store-specific Purchasing subsystems.

    private EState m_state;
    /// <summary>
    /// This stays AppNotKnown until an initialization actually fails.
    /// </summary>
    private InitializationFailureReason m_initializationError = InitializationFailureReason.AppNotKnown;
    private Dictionary<InitializationFailureReason, string> m_initErrorMsgs = new Dictionary<InitializationFailureReason, string>();

    public enum EPurchaseState
    {
        None,
        Purchasing,
        PurchaseFailed,
        PurchaseSucceed
    }
    private EPurchaseState m_purchaseState;
    private PurchaseFailureReason m_lastPurchaseReason;
    private Dictionary<PurchaseFailureReason, string> m_errorMsgs = new Dictionary<PurchaseFailureReason, string>();

    private string m_purchasingProductId;
    private Product m_lastPurchasedProduct;
    private CrossPlatformValidator m_validator;
    
     
    public GameStore()
    {
        m_state = EState.NotInitialized;
    }

    public EState State{
        get
        {
            return m_state;
        }
    }

    public InitializationFailureReason InitializationError{
        get
        {
            return m_initializationError;
        }
    }
    /// <summary>
    /// The map is empty until InitializePurchasing fills it. Before then, or for an unmapped
    /// reason, the indexer throws KeyNotFoundException.
    /// </summary>
    public string GetInitalizationFailureLocKey()
    {
        return m_initErrorMsgs[m_initializationError];
    }
    public EPurchaseState PurchaseState{
        get
        {
            return m_purchaseState;
        }
    }

    /// <summary>
    /// This is only meaningful once PurchaseState is PurchaseFailed. Only the seven reasons mapped
    /// in InitializePurchasing are found; any other throws KeyNotFoundException.
    /// </summary>
    public string GetPurchaseFailureLocKey()
    {
        return m_errorMsgs[m_lastPurchaseReason];
    }

    /// <summary>
    /// This is null before the first successful purchase. A later failure does not clear it.
    /// </summary>
    public Product GetLastPurchasedProduct()
    {
        return m_lastPurchasedProduct;
    }

    void Init()
    {
        // Retries only from NotInitialized or InitializationFailed. An initialization already in
        // progress is left alone.
        if (m_state == EState.NotInitialized || m_state == EState.InitializationFailed)
        {
            Debug.Log("Initializing the Store");
            // If we haven't set up the Unity Purchasing reference
            InitializePurchasing();
        }
        else
        {
            Debug.Log("Store already initialized");
        }
    }

    public void InitializePurchasing()
    {
        Debug.Log("InitializePurchasing");
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // The loc-key maps are filled here, and refilled on retry. Both Get...LocKey methods
        // depend on this having run.
        m_initErrorMsgs[InitializationFailureReason.PurchasingUnavailable] = "store_DevicePurchasingUnavailable";
        m_initErrorMsgs[InitializationFailureReason.NoProductsAvailable] = "store_NoProductsAvailable";
        m_initErrorMsgs[InitializationFailureReason.AppNotKnown] = "store_AppNotKnown";

        m_errorMsgs[PurchaseFailureReason.PurchasingUnavailable] = "store_PurchasingUnavailable";
        m_errorMsgs[PurchaseFailureReason.ExistingPurchasePending] = "store_ExistingPurchasePending";
        m_errorMsgs[PurchaseFailureReason.ProductUnavailable] = "store_ProductUnavailable";
        m_errorMsgs[PurchaseFailureReason.SignatureInvalid] = "store_SignatureInvalid";
        m_errorMsgs[PurchaseFailureReason.UserCancelled] = "store_UserCancelled";
        m_errorMsgs[PurchaseFailureReason.PaymentDeclined] = "store_PaymentDeclined";
        m_errorMsgs[PurchaseFailureReason.Unknown] = "store_Unknown";

        // The state is set before the asynchronous Initialize so that Init will not start it
        // again. The outcome arrives in OnInitialized or OnInitializeFailed.
        m_state = EState.Initializing;
        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        Debug.Log("Initializing Products");
        StoreConfig storeCfg = ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig();

        foreach(var offer in storeCfg.m_storeOffers)
        {
            Debug.Log("+ Adding product" + offer.m_productId);
            // Every offer is registered as Consumable, so it can be bought repeatedly. Product IDs
            // from the config must match the store's IDs and the receipt IDs checked in
            // ProcessPurchase.
            builder.AddProduct(offer.m_productId, ProductType.Consumable);
        }
        // A receipt that fails validation against this tangle data and the bundle identifier makes
        // Validate throw IAPSecurityException in ProcessPurchase.
        m_validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }
        
    
    private bool IsInitialized()
    {
        return m_state == EState.Ready;
    }


    /// <summary>
    /// The three getters below return null when not Ready, when the ID is unknown, or when the
    /// product is not available to purchase. Callers must handle null.
    /// </summary>
    public string GetProductTitle(string productId)
    {
        if (IsInitialized())
        {
            // s_storeController is assigned before m_state becomes Ready, so it is set here.
            Product product = s_storeController.products.WithID(productId);
            if (product !=null)
            {
                if (product.availableToPurchase)
                {
                    return product.metadata.localizedTitle;
                }
                else
                {
                    Debug.LogError("Product is not available");
                }
            }
            else{
                Debug.LogError("Product "+ productId + " not found!");
            }
        }
        return null;
    }

    public string GetProductPriceString(string productId)
    {
        if (IsInitialized())
        {
            Product product = s_storeController.products.WithID(productId);
            if (product !=null)
            {
                if (product.availableToPurchase)
                {
                    return product.metadata.localizedPriceString;
                }
                else
                {
                    Debug.LogError("Product is not available");
                }
            }
            else{
                Debug.LogError("Product "+ productId + " not found!");
            }
        }
        return null;
    }

    public string GetProductDescription(string productId)
    {
        if (IsInitialized())
        {
            Product product = s_storeController.products.WithID(productId);
            if (product !=null)
            {
                if (product.availableToPurchase)
                {
                    return product.metadata.localizedDescription;
                }
                else
                {
                    Debug.LogError("Product is not available");
                }
            }
            else{
                Debug.LogError("Product "+ productId + " not found!");
            }
        }
        return null;
    }

    public bool BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized() && PurchaseState != EPurchaseState.Purchasing)
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = s_storeController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_purchaseState = EPurchaseState.Purchasing;
                // ProcessPurchase compares each receipt's product ID with this value. It is set
                // before InitiatePurchase so an immediate callback sees it.
                m_purchasingProductId = product.definition.id;
                
                // Asynchronously purchase the product, expect a response either 
                // in ProcessPurchase or OnPurchaseFailed.
                s_storeController.InitiatePurchase(product);
                // True only means the purchase was started. Poll PurchaseState for the outcome.
                return true;
            }
            else{
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                return false;
            }
        }
        // Otherwise ...
        else
        {
            // ... report the product look-up failure situation  
            Debug.Log("BuyProductID FAIL. Not initialized or already doing another purchase.");
            return false;
        }
    }

    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google.
    // Apple currently requires explicit purchase restoration for IAP conforming to App Store guidelines.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = s_storeExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        // Otherwise ...
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }


    // --- IStoreListener

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        s_storeController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        s_storeExtensionProvider = extensions;

        // Ready is set only after both references are stored.
        m_state = EState.Ready;


        Product[] allProducts = s_storeController.products.all;
        Debug.Log("Listing products:"+allProducts.Length);
        foreach(var p in allProducts)
        {
            Debug.Log("Title:"+p.metadata.localizedTitle + " Price:"+ p.metadata.localizedPriceString);
        }

    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        // The reason is kept for GetInitalizationFailureLocKey. Init may retry from this state.
        m_state = EState.InitializationFailed;
        m_initializationError = error;
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A consumable product has been purchased by this user.
        Debug.Log(string.Format("Validate purchase: Product: '{0}'", args.purchasedProduct.definition.id));
        try {
            // Validate throws IAPSecurityException for a receipt that fails validation. The result
            // can hold several in-app receipts, and each one is checked below.
            var result = m_validator.Validate(args.purchasedProduct.receipt);
            Debug.Log("Receipt is valid. Contents:");
            foreach (IPurchaseReceipt productReceipt in result) {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);
                
                // Any receipt for a different product rejects the whole purchase. Throwing reuses
                // the rejection path below. Restored transactions are compared with the ID from
                // the last BuyProductID call.
                if (m_purchasingProductId != productReceipt.productID)
                {
                    throw new IAPSecurityException("product ID mismatch, invalid receipt contents: "+ m_purchasingProductId + "/"+ productReceipt.productID);
                }

                GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                if (null != google) {
                    Debug.Log(google.purchaseState);
                    Debug.Log(google.purchaseToken);
                }

                AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
                if (null != apple) {
                    Debug.Log(apple.originalTransactionIdentifier);
                    Debug.Log(apple.subscriptionExpirationDate);
                    Debug.Log(apple.cancellationDate);
                    Debug.Log(apple.quantity);
                }
            }
        } catch (IAPSecurityException e) {
            Debug.LogError("Invalid receipt, not unlocking content. "+ e.Message);
            m_lastPurchaseReason = PurchaseFailureReason.SignatureInvalid;
            m_purchaseState = EPurchaseState.PurchaseFailed;
            // Complete is returned even on rejection, so Unity IAP does not deliver this
            // transaction again. No content is granted.
            return PurchaseProcessingResult.Complete;
        }
        Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'",args.purchasedProduct.definition.id));

        // Complete is returned right away, so the store will not redeliver this purchase. The
        // grant must come from GetLastPurchasedProduct in this session.
        m_purchaseState = EPurchaseState.PurchaseSucceed;

        m_lastPurchasedProduct = args.purchasedProduct;

        // Return a flag indicating wither this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        // The reason is kept for GetPurchaseFailureLocKey.
        m_lastPurchaseReason = failureReason;
        m_purchaseState = EPurchaseState.PurchaseFailed;
    }
}//end class

}//end ns
