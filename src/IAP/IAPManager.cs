using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Billing;
using MELROREN.SceneLoading;
using UnityEngine;

namespace MELROREN.IAP
{
    /// <summary>
    /// The game's link to the app store's billing. The store is asked about the products named by
    /// the default pricepoints, and a product the store gives no price keeps its default one. A
    /// paid purchase is recorded in IAPPurchaseDatabase before it is reported, so it is given even
    /// if the app stops before the shop gives it.
    /// </summary>
    public class IAPManager : MonoBehaviourSingleton<IAPManager>
    {
        private static readonly Regex PriceNumber = new Regex(@"\d+(?:[.,]\d+)?");

        private Dictionary<string, string> _defaultPricepoints = new Dictionary<string, string>();

        /// <summary>
        /// The instance, made on first use and kept across scene loads. RootController's
        /// ShopController asks for it while the game starts, before any scene object could hold it.
        /// </summary>
        public new static IAPManager Instance
        {
            get
            {
                if (!IsAvailable)
                {
                    var manager = new GameObject(typeof(IAPManager).Name);
                    manager.AddComponent<DontDestroyOnLoad>();
                    manager.AddComponent<IAPManager>();
                }
                return MonoBehaviourSingleton<IAPManager>.Instance;
            }
        }

        /// <summary>
        /// Product id to the price shown until the store gives one, e.g. "$0.99".
        /// </summary>
        public void SetDefaultPricepoints(Dictionary<string, string> pricepoints)
        {
            _defaultPricepoints = new Dictionary<string, string>(pricepoints);
        }

        /// <summary>
        /// The store's products, one for each pricepoint product it knows. An empty list means the
        /// store has none to offer yet.
        /// </summary>
        public void GetIAPList(Action<StoreProduct[]> callback)
        {
            if (_defaultPricepoints.Count == 0)
            {
                Debug.LogWarning("[IAPManager] No pricepoints name a product to ask the store about.");
                callback(new StoreProduct[0]);
                return;
            }

            BillingStore.QueryProducts(_defaultPricepoints.Keys, products =>
            {
                var storeProducts = new List<StoreProduct>();
                foreach (BillingProduct product in products)
                {
                    storeProducts.Add(ToStoreProduct(product));
                }
                callback(storeProducts.ToArray());
            });
        }

        public void PurchaseProduct(StoreProduct product, Action<PurchaseResult> callback)
        {
            BillingStore.Purchase(product.Identifier, purchase =>
            {
                if (!purchase.Paid || string.IsNullOrEmpty(purchase.OrderId))
                {
                    Debug.LogWarningFormat("[IAPManager] The store did not sell {0}.", product.Identifier);
                    callback(new PurchaseResult(false, null, product));
                    return;
                }

                IAPPurchaseDatabase.AddPurchase(purchase.OrderId, product.Identifier);
                callback(new PurchaseResult(true, purchase.OrderId, product));
            });
        }

        private StoreProduct ToStoreProduct(BillingProduct product)
        {
            decimal price = product.Price;
            string defaultPrice;
            if (price <= 0 && _defaultPricepoints.TryGetValue(product.ProductId, out defaultPrice))
            {
                price = ReadPrice(defaultPrice);
            }
            return new StoreProduct(product.ProductId, product.Title, price, product.CurrencyCode);
        }

        /// <summary>
        /// The number in a shown price: "$4.99" or "4,99 €" gives 4.99; 0 when there is none.
        /// </summary>
        private static decimal ReadPrice(string shownPrice)
        {
            Match number = PriceNumber.Match(shownPrice);
            decimal price;
            if (!number.Success
                || !decimal.TryParse(number.Value.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out price))
            {
                Debug.LogErrorFormat("[IAPManager] Can't read a price from the pricepoint '{0}'.", shownPrice);
                return 0;
            }
            return price;
        }
    }
}
