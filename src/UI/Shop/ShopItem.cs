using MELROREN.IAP;
using MELROREN.Properties;

namespace MELROREN.UI.Shop
{
    /// <summary>
    /// Something the shop sells. ShopController buys each kind its own way: diamonds with real
    /// money, card packs and coins with diamonds, cards with coins.
    /// </summary>
    public abstract class ShopItem
    {
        public static CardPackShopItem CreateCardPackItem(CardPackProperties properties)
        {
            return new CardPackShopItem(properties.PackType, properties.DiamondsCost);
        }

        public static CoinShopItem CreateCoinsItem(long priceInDiamonds, long coinsAmount)
        {
            return new CoinShopItem(priceInDiamonds, coinsAmount);
        }

        public static IAPShopItem CreateIAPItem(MELRORENStoreProduct product)
        {
            return new IAPShopItem(product);
        }
    }
}
