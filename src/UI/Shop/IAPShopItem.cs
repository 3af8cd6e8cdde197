/*
 * Wraps one store product that the internal constructor sets once. ToString reads the diamond
 * amount and the store product's identifier, price and currency code, so a null Product or
 * StoreProduct throws there.
 */
using MELROREN.IAP;

namespace MELROREN.UI.Shop
{
    /// <summary>
    /// Diamonds bought with real money through the app store.
    /// </summary>
    public class IAPShopItem : ShopItem
    {
        internal IAPShopItem(MELRORENStoreProduct product)
        {
            Product = product;
        }

        public MELRORENStoreProduct Product { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} diamonds ({1}, {2} {3})", Product.DiamondsAmount, Product.StoreProduct.Identifier,
                Product.StoreProduct.Price, Product.StoreProduct.CurrencyCode);
        }
    }
}
