// Stand-in for Unity's in-app purchasing package (UnityEngine.Purchasing) over the device's app
// store: there is no store here. It lists the products it is set up with, titled by their ids, in
// US dollars but with no price, and declines every purchase unpaid, unless a test's own call has set
// the next purchase of a product to succeed. It answers at once.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum InitializationFailureReason
    {
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public sealed class StandardPurchasingModule
    {
        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public sealed class ConfigurationBuilder
    {
        internal readonly List<string> ProductIds = new List<string>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            ProductIds.Add(id);
            return this;
        }
    }

    public sealed class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; private set; }
    }

    /// <summary>The store's listing of a product; localizedPrice 0 means no price.</summary>
    public sealed class ProductMetadata
    {
        internal ProductMetadata(string title, decimal price, string currencyCode)
        {
            localizedTitle = title;
            localizedPrice = price;
            isoCurrencyCode = currencyCode;
        }

        public string localizedTitle { get; private set; }

        public decimal localizedPrice { get; private set; }

        public string isoCurrencyCode { get; private set; }
    }

    public sealed class Product
    {
        internal Product(string id)
        {
            definition = new ProductDefinition(id);
            metadata = new ProductMetadata(id, 0m, "USD");
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        /// <summary>The order id of the product's last paid purchase.</summary>
        public string transactionID { get; internal set; }
    }

    public sealed class ProductCollection
    {
        private readonly Dictionary<string, Product> _products = new Dictionary<string, Product>();

        internal ProductCollection(IEnumerable<string> productIds)
        {
            foreach (string productId in productIds)
            {
                _products[productId] = new Product(productId);
            }
        }

        /// <summary>The product with this id, or null when the store was not set up with it.</summary>
        public Product WithID(string id)
        {
            Product product;
            _products.TryGetValue(id, out product);
            return product;
        }
    }

    public sealed class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        private static readonly List<string> PaidNextPurchases = new List<string>();

        /// <summary>Sets the store up at once with the builder's products.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, new ProductCollection(builder.ProductIds));
            listener.OnInitialized(store, store);
        }

        /// <summary>Tests only: the next purchase of the product is paid, with a new order id.</summary>
        public static void SucceedNextPurchaseForTest(string productId)
        {
            PaidNextPurchases.Add(productId);
        }

        private sealed class Store : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener _listener;

            internal Store(IStoreListener listener, ProductCollection products)
            {
                _listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            /// <summary>Answers at once: declined, unless a test set this product's next purchase to succeed.</summary>
            public void InitiatePurchase(Product product)
            {
                if (PaidNextPurchases.Remove(product.definition.id))
                {
                    product.transactionID = "STANDIN." + Guid.NewGuid().ToString("N");
                    _listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
                else
                {
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
            }
        }
    }
}
