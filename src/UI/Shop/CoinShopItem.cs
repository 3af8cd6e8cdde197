/*
 * A read-only offer whose internal constructor, callable only inside this assembly, sets both
 * amounts once. ToString formats them; for example, 500 coins and 20 diamonds give "500 coins for
 * 20 diamonds".
 */
namespace MELROREN.UI.Shop
{
    /// <summary>
    /// Coins bought with diamonds.
    /// </summary>
    public class CoinShopItem : ShopItem
    {
        internal CoinShopItem(long diamondCost, long coinsAmount)
        {
            DiamondCost = diamondCost;
            CoinsAmount = coinsAmount;
        }

        public long DiamondCost { get; private set; }

        public long CoinsAmount { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} coins for {1} diamonds", CoinsAmount, DiamondCost);
        }
    }
}
