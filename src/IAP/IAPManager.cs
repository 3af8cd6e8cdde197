using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using MELROREN.SceneLoading;
using UnityEngine;
using UnityEngine.Purchasing;

namespace MELROREN.IAP
{
    /// <summary>
    /// The game's link to the app store's billing, through Unity's in-app purchasing. The store is
    /// set up, on the first list asked for, with the products named by the default pricepoints, and
    /// a product the store gives no price keeps its default one. A
    /// paid purchase is recorded in IAPPurchaseDatabase before it is reported, so it is given even
    /// if the app stops before the shop gives it.
    /// </summary>
    public class IAPManager : MonoBehaviourSingleton<IAPManager>, IStoreListener
    {
        private static readonly Regex PriceNumber = new Regex(@"\d+(?:[.,]\d+)?");

        private Dictionary<string, string> _defaultPricepoints = new Dictionary<string, string>();

        private IStoreController _store;

        /// <summary>Lists asked for while the store is being set up.</summary>
        private readonly List<Action<StoreProduct[]>> _listsWaiting = new List<Action<StoreProduct[]>>();

        /// <summary>Product id to the answer of its purchase in progress, given the order id or null.</summary>
        private readonly Dictionary<string, Action<string>> _purchases = new Dictionary<string, Action<string>>();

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

            if (_store != null)
            {
                callback(ListProducts());
                return;
            }

            _listsWaiting.Add(callback);
            if (_listsWaiting.Count > 1)
                return; // The store is being set up already.

            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (string productId in _defaultPricepoints.Keys)
            {
                builder.AddProduct(productId, ProductType.Consumable);
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public void PurchaseProduct(StoreProduct product, Action<PurchaseResult> callback)
        {
            Action<string> answer = orderId =>
            {
                if (string.IsNullOrEmpty(orderId))
                {
                    Debug.LogWarningFormat("[IAPManager] The store did not sell {0}.", product.Identifier);
                    callback(new PurchaseResult(false, null, product));
                    return;
                }
                callback(new PurchaseResult(true, orderId, product));
            };

            Product storeProduct = _store == null ? null : _store.products.WithID(product.Identifier);
            if (storeProduct == null)
            {
                answer(null);
                return;
            }
            _purchases[product.Identifier] = answer;
            _store.InitiatePurchase(storeProduct);
        }

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _store = controller;
            AnswerListsWaiting(ListProducts());
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogWarningFormat("[IAPManager] The store could not be set up: {0}.", error);
            AnswerListsWaiting(new StoreProduct[0]);
        }

        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
        {
            Product product = e.purchasedProduct;
            if (!string.IsNullOrEmpty(product.transactionID))
            {
                IAPPurchaseDatabase.AddPurchase(product.transactionID, product.definition.id);
            }
            AnswerPurchase(product, product.transactionID);
            return PurchaseProcessingResult.Complete;
        }

        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            Debug.LogWarningFormat("[IAPManager] The purchase of {0} failed: {1}.", product.definition.id, reason);
            AnswerPurchase(product, null);
        }

        private void AnswerListsWaiting(StoreProduct[] products)
        {
            Action<StoreProduct[]>[] callbacks = _listsWaiting.ToArray();
            _listsWaiting.Clear();
            foreach (Action<StoreProduct[]> callback in callbacks)
            {
                callback(products);
            }
        }

        private void AnswerPurchase(Product product, string orderId)
        {
            Action<string> answer;
            if (_purchases.TryGetValue(product.definition.id, out answer))
            {
                _purchases.Remove(product.definition.id);
                answer(orderId);
            }
        }

        /// <summary>
        /// The store's products, one for each pricepoint product it was set up with.
        /// </summary>
        private StoreProduct[] ListProducts()
        {
            var storeProducts = new List<StoreProduct>();
            foreach (string productId in _defaultPricepoints.Keys)
            {
                Product product = _store.products.WithID(productId);
                if (product != null)
                {
                    storeProducts.Add(ToStoreProduct(product));
                }
            }
            return storeProducts.ToArray();
        }

        private StoreProduct ToStoreProduct(Product product)
        {
            decimal price = product.metadata.localizedPrice;
            string defaultPrice;
            if (price <= 0 && _defaultPricepoints.TryGetValue(product.definition.id, out defaultPrice))
            {
                price = ReadPrice(defaultPrice);
            }
            return new StoreProduct(product.definition.id, product.metadata.localizedTitle, price, product.metadata.isoCurrencyCode);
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
