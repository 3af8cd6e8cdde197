// Stand-in for the app store's billing service (the device store's in-app purchase plugin): there is
// no store here. It lists the products it is asked about, in US dollars but with no price, and answers
// every purchase unpaid, unless a test's own call has set the next purchase of a product to succeed.
using System;
using System.Collections.Generic;

namespace Billing
{
    /// <summary>A product as the store lists it; Price 0 means no price.</summary>
    public sealed class BillingProduct
    {
        internal BillingProduct(string productId, string title, decimal price, string currencyCode)
        {
            ProductId = productId;
            Title = title;
            Price = price;
            CurrencyCode = currencyCode;
        }

        public string ProductId { get; private set; }

        public string Title { get; private set; }

        public decimal Price { get; private set; }

        public string CurrencyCode { get; private set; }
    }

    /// <summary>The store's answer to a purchase; OrderId is null when it was not paid.</summary>
    public sealed class BillingPurchase
    {
        internal BillingPurchase(bool paid, string orderId)
        {
            Paid = paid;
            OrderId = orderId;
        }

        public bool Paid { get; private set; }

        public string OrderId { get; private set; }
    }

    public static class BillingStore
    {
        private static readonly List<string> PaidNextPurchases = new List<string>();

        /// <summary>Answers at once with one product for each id asked about, titled by its id, in US dollars and without a price.</summary>
        public static void QueryProducts(IEnumerable<string> productIds, Action<BillingProduct[]> callback)
        {
            var products = new List<BillingProduct>();
            foreach (string productId in productIds)
            {
                products.Add(new BillingProduct(productId, productId, 0m, "USD"));
            }
            callback(products.ToArray());
        }

        /// <summary>Answers at once: unpaid, unless a test set this product's next purchase to succeed.</summary>
        public static void Purchase(string productId, Action<BillingPurchase> callback)
        {
            if (PaidNextPurchases.Remove(productId))
            {
                callback(new BillingPurchase(true, "STANDIN." + Guid.NewGuid().ToString("N")));
            }
            else
            {
                callback(new BillingPurchase(false, null));
            }
        }

        /// <summary>Tests only: the next purchase of the product is paid, with a new order id.</summary>
        public static void SucceedNextPurchaseForTest(string productId)
        {
            PaidNextPurchases.Add(productId);
        }
    }
}
