/*
 * Sells seven consumable products through Unity IAP and sends each purchase to the game server for
 * validation before confirming it with the store. Init registers the products and the
 * server-message handlers, and OnInitialized stores the controller and extensions that
 * IsInitialised checks. Purchase lets only one purchase run at a time through processingPurchase.
 * ProcessPurchase keeps each product in pendingPurchases by transaction id, sends its receipt to
 * the server and returns Pending. A matching server reply then confirms the transaction. Server
 * replies, server errors and store failures all clear the flag and raise the static events.
 */
using System.Collections.Generic;
using Pellabex.Analytics;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Pellabex.IAP
{
    public class IAPManager : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// These events are static, so listeners subscribe without holding an instance; each one is
        /// null-checked before it is raised.
        /// </summary>
        public static event OnInitEventHandler OnInit;
        public static event OnPurchaseCompleteHandler OnPurchaseComplete;
        public static event OnPurchaseDeferredHandler OnPurchaseDeferred;
        public static event OnPurchaseErrorHandler OnPurchaseError;

        /// <summary>
        /// Set in both Awake and Start, so the most recently woken component becomes the instance.
        /// </summary>
        public static IAPManager Instance { get; private set; }

        public bool IsInitialised
        {
            get
            {
                // This reads Instance rather than this, and it turns true only once OnInitialized
                // has stored both values.
                return Instance.controller != null && Instance.extensions != null;
            }
        }

        private IStoreController controller;
        private IExtensionProvider extensions;

        /// <summary>
        /// Keyed by store transaction id from ProcessPurchase until the server answers;
        /// Dictionary.Add throws if the same id arrives twice.
        /// </summary>
        private readonly Dictionary<string, Product> pendingPurchases = new Dictionary<string, Product>();
        /// <summary>
        /// Holds purchases the store reported as deferred, removed once ProcessPurchase receives
        /// the same transaction id.
        /// </summary>
        private readonly Dictionary<string, Product> deferredPurchases = new Dictionary<string, Product>();

        /// <summary>
        /// True from a successful Purchase call until the store fails the purchase or the server
        /// replies or errors for BuyHardCurrency.
        /// </summary>
        private bool processingPurchase;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            Instance = this;
        }

        public void Init(ConfigurationBuilder builder)
        {
            // Once the store has initialised, later calls return here without registering handlers
            // again.
            if (this.controller != null) { return; }

            // The builder argument is replaced here, so whatever the caller passes is not used.
            builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Each product has one shared id plus a separate id for each store, and the shared id
            // is what Purchase and ProcessPurchase use.
            builder.AddProduct("com.calreno.quaneno.iap_hard_xxs", ProductType.Consumable, new IDs { { "appstore.quaneno.iap_hard_xxs", "AppleAppStore" }, { "gplay.quaneno.iap_hard_xxs", "GooglePlay" } });
            builder.AddProduct("com.calreno.quaneno.iap_hard_xs", ProductType.Consumable, new IDs { { "appstore.quaneno.iap_hard_xs", "AppleAppStore" }, { "gplay.quaneno.iap_hard_xs", "GooglePlay" } });
            builder.AddProduct("com.calreno.quaneno.iap_hard_s", ProductType.Consumable, new IDs { { "appstore.quaneno.iap_hard_s", "AppleAppStore" }, { "gplay.quaneno.iap_hard_s", "GooglePlay" } });
            builder.AddProduct("com.calreno.quaneno.iap_hard_m", ProductType.Consumable, new IDs { { "appstore.quaneno.iap_hard_m", "AppleAppStore" }, { "gplay.quaneno.iap_hard_m", "GooglePlay" } });
            builder.AddProduct("com.calreno.quaneno.iap_hard_l", ProductType.Consumable, new IDs { { "appstore.quaneno.iap_hard_l", "AppleAppStore" }, { "gplay.quaneno.iap_hard_l", "GooglePlay" } });
            builder.AddProduct("com.calreno.quaneno.iap_hard_xl", ProductType.Consumable, new IDs { { "appstore.quaneno.iap_hard_xl", "AppleAppStore" }, { "gplay.quaneno.iap_hard_xl", "GooglePlay" } });
            builder.AddProduct("com.calreno.quaneno.iap_hard_xxl", ProductType.Consumable, new IDs { { "appstore.quaneno.iap_hard_xxl", "AppleAppStore" }, { "gplay.quaneno.iap_hard_xxl", "GooglePlay" } });

            // Initialisation is asynchronous; the outcome arrives later in OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);

            NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
            NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;
        }

        public Product GetProductWithId(string productId)
        {
            // Returns null until the store has initialised.
            if (controller != null && controller.products != null) { return controller.products.WithID(productId); }

            return null;
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            this.extensions = extensions;

            // Deferred purchases from the Apple store extension are routed into
            // OnPurchaseDeferredInternal.
            this.extensions.GetExtension<IAppleExtensions>().RegisterPurchaseDeferredListener(OnPurchaseDeferredInternal);

            LogProducts();

            if (OnInit != null)
            {
                OnInit.Invoke(true);
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError(string.Format("IAPManager.OnInitializeFailed initialisation error {0}", error.ToString()));

            if (OnInit != null)
            {
                OnInit.Invoke(false);
            }
        }

        public void RestorePurchases()
        {
            // Does nothing before initialisation; restored transactions come back through
            // ProcessPurchase, and only a successful restore is logged here.
            if (IsInitialised)
            {
                extensions.GetExtension<IAppleExtensions>().RestoreTransactions((result) =>
                {
                    if (result)
                    {
                        AnalyticManager.LogEvent("SHOP", "TRANSACTION_RESTORED");
                    }
                });
            }
        }

        public bool Purchase(string productId)
        {
            if (IsInitialised)
            {
                // A second call while a purchase is in flight returns false without raising any
                // event.
                if (!processingPurchase)
                {
                    processingPurchase = true;
                    AnalyticManager.LogEvent("SHOP", "INITIATE_PURCHASE", productId);
                    controller.InitiatePurchase(productId);
                    return true;
                }

                return false;
            }
            else
            {
                // Before initialisation the caller is told through OnPurchaseError with a null
                // product.
                if (OnPurchaseError != null)
                {
                    OnPurchaseError.Invoke(null, PurchaseFailureReason.Unknown);
                }

                return false;
            }
        }

        private void OnPurchaseDeferredInternal(Product product)
        {
            AnalyticManager.LogEvent("SHOP", "DEFERRED_PURCHASE", product.definition.id);

            deferredPurchases.Add(product.transactionID, product);

            if (OnPurchaseDeferred != null)
            {
                OnPurchaseDeferred.Invoke(product);
            }
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Product product = e.purchasedProduct;
            string productId = product.definition.id;
            string transactionId = product.transactionID;
            string receipt = product.receipt;

            Debug.Log(receipt);
            Debug.Log(string.Format("IAPManager.ProcessPurchase processing purchase for product {0}", productId));

            // A deferred purchase that now completes is dropped from the deferred list before it
            // becomes pending.
            if (deferredPurchases.ContainsKey(transactionId))
            {
                deferredPurchases.Remove(transactionId);
            }

            pendingPurchases.Add(transactionId, product);

            // The receipt string is parsed into a JSON object so the server message carries
            // structured data rather than a string.
            object receiptJson = MiniJSON.Json.Deserialize(receipt);

            NetworkManager.SendBuyHardCurrencyMessage(productId, transactionId, receiptJson);

            AnalyticManager.LogEvent("SHOP", "PROCESS_PURCHASE", productId);

            // Pending keeps the store transaction open until ConfirmPendingPurchase, so the store
            // delivers it again if it is never confirmed.
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            string errorMessage = string.Format("IAPManager.OnPurchaseFailed purchase failed for product {0} with reason {1}", product.definition.id, reason.ToString());
            AnalyticManager.LogException(string.Format("IAPPF {0}", reason.ToString()), false);
            Debug.LogError(errorMessage);

            // Clearing the flag lets Purchase start a new purchase.
            processingPurchase = false;

            if (OnPurchaseError != null)
            {
                OnPurchaseError.Invoke(product, reason);
            }
        }

        /// <summary>
        /// Only the BuyHardCurrency command is handled; other commands pass through untouched.
        /// </summary>
        private void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null)
        {
            switch (command)
            {
                case ServerCommand.BuyHardCurrency:
                {
                    // The as cast yields null when data is not a BuyHardCurrencyMessage.
                    BuyHardCurrencyMessage msg = data as BuyHardCurrencyMessage;

                    // Only transactions this instance is waiting on are confirmed; for an unknown
                    // id the flag is still cleared below.
                    if (pendingPurchases.ContainsKey(msg.transactionId))
                    {
                        Product product = pendingPurchases[msg.transactionId];
                        ProductMetadata metadata = product.metadata;
                        pendingPurchases.Remove(msg.transactionId);

                        // Confirming after the server has answered closes the store transaction,
                        // so this consumable is not delivered again.
                        controller.ConfirmPendingPurchase(product);

                        // The decimal price is cast to double, and the quantity is always logged
                        // as 1.
                        AnalyticManager.LogIAP(product.definition.id, metadata.localizedTitle, product.definition.storeSpecificId, string.Empty,
                            (double)metadata.localizedPrice, 1, metadata.isoCurrencyCode);

                        // The currency value is taken from the server message rather than computed
                        // on the client.
                        Global.User.SetHardCurrency(msg.hardCurrency);

                        if (OnPurchaseComplete != null)
                        {
                            OnPurchaseComplete.Invoke(product, msg);
                        }
                    }

                    // Cleared for every BuyHardCurrency reply, whether or not its transaction was
                    // pending.
                    processingPurchase = false;
                    break;
                }
            }
        }

        /// <summary>
        /// On a server error the product stays in pendingPurchases and its store transaction stays
        /// unconfirmed.
        /// </summary>
        private void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
        {
            switch (command)
            {
                case ClientCommand.BuyHardCurrency:
                    {
                        AnalyticManager.LogException(string.Format("IAPGCEM {0}", error.ToString()), false);

                        if (OnPurchaseError != null)
                        {
                            OnPurchaseError.Invoke(null, PurchaseFailureReason.Unknown);
                        }

                        processingPurchase = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds one tab-indented line per product with its title, description and price; it is
        /// only called after the controller is set.
        /// </summary>
        private void LogProducts()
        {
            Debug.LogWarning("IAP Products:");

            string productList = string.Empty;

            foreach (Product p in controller.products.all)
            {
                productList += string.Format("\t{0}:{1}:{2}\n", p.metadata.localizedTitle, p.metadata.localizedDescription, p.metadata.localizedPriceString);
            }

            Debug.LogWarning(productList);
        }

        /// <summary>
        /// Success is false when the store failed to initialise.
        /// </summary>
        public delegate void OnInitEventHandler(bool success);
        public delegate void OnPurchaseCompleteHandler(Product product, BuyHardCurrencyMessage message);
        public delegate void OnPurchaseDeferredHandler(Product product);
        /// <summary>
        /// Product is null when the error comes from the server or from calling Purchase before
        /// initialisation.
        /// </summary>
        public delegate void OnPurchaseErrorHandler(Product product, PurchaseFailureReason reason);
    }
}
