// Stand-in for Unity IAP (UnityEngine.Purchasing; the store is not available here): products are always available,
// and every purchase answers unpaid.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    // The stand-in store never fails to start.
    public enum InitializationFailureReason
    {
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance() => instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string localizedPriceString)
        {
            this.localizedPriceString = localizedPriceString;
        }

        public string localizedPriceString { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }

        public ProductMetadata metadata { get; }

        // The stand-in store offers every configured product.
        public bool availableToPurchase => true;
    }

    public class ProductCollection
    {
        private readonly List<Product> products;

        internal ProductCollection(List<Product> products)
        {
            this.products = products;
        }

        // null when no product has that id.
        public Product WithID(string id) => products.Find(product => product.definition.id == id);
    }

    // What was bought; the scripts read nothing of it.
    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs()
        {
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);
    }

    // The store-specific extensions; the scripts keep it but ask nothing of it.
    public interface IExtensionProvider
    {
    }

    public static class UnityPurchasing
    {
        // The price the stand-in store shows for every product.
        private const string LocalizedPrice = "¥120";

        // FOR TESTS ONLY. A test sets it to make InitiatePurchase answer paid (ProcessPurchase) instead of declined.
        // No key, setting or environment variable switches it: outside a test's own call every purchase is unpaid.
        internal static bool TestAnswerPaid;

        // Answers at once: every configured product is available at the stand-in's price.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.products.ConvertAll(definition => new Product(definition, new ProductMetadata(LocalizedPrice)));
            listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
        }

        private sealed class StoreController : IStoreController
        {
            private readonly IStoreListener listener;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            // No payment is ever taken: the purchase is declined (unless a test asked for paid).
            public void InitiatePurchase(Product product)
            {
                if (TestAnswerPaid) listener.ProcessPurchase(new PurchaseEventArgs());
                else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        private sealed class ExtensionProvider : IExtensionProvider
        {
        }
    }
}
