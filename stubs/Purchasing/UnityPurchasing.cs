// Stand-in for Unity IAP (UnityEngine.Purchasing) as billing that answers unpaid: initialisation fails, so every purchase fails.
// Only a test's own call, UnityPurchasing.DeliverPurchase, hands a purchase to the listener (the store then counts as open for it).
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public class ProductDefinition
    {
        public string id, storeSpecificId;
        public ProductType type;
    }

    public class ProductMetadata
    {
        public decimal localizedPrice;
        public string isoCurrencyCode = "";
    }

    public class Product
    {
        public ProductDefinition definition;
        /// <summary>
        /// Nothing fills this metadata, so every product keeps a localizedPrice of 0 and an empty
        /// isoCurrencyCode, where Unity IAP takes them from the store.
        /// </summary>
        public ProductMetadata metadata = new ProductMetadata();
        public bool availableToPurchase;
        public string receipt;
    }

    public class ProductCollection
    {
        public readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        public readonly List<ProductDefinition> products = new List<ProductDefinition>();
        /// <summary>
        /// The modules are ignored, so no store is set up from them as Unity IAP does.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, storeSpecificId = id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        static IStoreListener listener;
        static ConfigurationBuilder builder;
        static StoreController store;

        /// <summary>Ids of the purchases the game confirmed (after DeliverPurchase).</summary>
        public static readonly List<string> confirmed = new List<string>();

        /// <summary>No store is reachable: the listener is told initialisation failed.</summary>
        public static void Initialize(IStoreListener storeListener, ConfigurationBuilder configuration)
        {
            listener = storeListener; builder = configuration; store = null;
            // The listener hears of the failure inside this call, while Unity IAP reports the
            // result of initialisation later, asynchronously.
            listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
        }

        /// <summary>Test-only: hands a paid purchase of productId with the given receipt to the listener, opening the store for it first.</summary>
        public static PurchaseProcessingResult DeliverPurchase(string productId, string receipt)
        {
            if (listener == null) throw new System.InvalidOperationException("the game has not loaded the store");
            if (store == null)
            {
                store = new StoreController();
                foreach (var d in builder.products) store.products.all.Add(new Product { definition = d, availableToPurchase = true });
                listener.OnInitialized(store, new ExtensionProvider());
            }
            var product = store.products.WithID(productId);
            product.receipt = receipt;
            return listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        class ExtensionProvider : IExtensionProvider { }

        class StoreController : IStoreController
        {
            public ProductCollection products { get; } = new ProductCollection();
            /// <summary>Nothing is paid: the purchase fails.</summary>
            public void InitiatePurchase(Product product) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); }
            public void ConfirmPendingPurchase(Product product) { confirmed.Add(product.definition.id); }
        }
    }
}
