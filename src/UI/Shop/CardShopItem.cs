using System;
using MELROREN.Properties;

namespace MELROREN.UI.Shop
{
    /// <summary>
    /// A card of the card shop's selection, bought with coins. Every copy bought while the card is
    /// on sale makes the next one dearer by CardShopProperties.CostIncreaseAmount times the base
    /// cost: with a base cost of 10 and 0.5, the copies cost 10, 15, 20, and so on.
    /// </summary>
    public class CardShopItem : ShopItem
    {
        /// <summary>
        /// How many copies the player chose to buy: one, five, or those missing for the next level.
        /// </summary>
        public enum PurchaseAmountType
        {
            One,
            Five,
            Upgrade
        }

        private readonly int _baseCost;
        private readonly int _timesBought;
        private readonly float _costIncreaseAmount;

        public CardShopItem(int baseCost, int timesBought, string cardName)
        {
            _baseCost = baseCost;
            _timesBought = timesBought;
            _costIncreaseAmount = new CardShopProperties().CostIncreaseAmount;
            CardName = cardName;
        }

        public string CardName { get; private set; }

        public PurchaseAmountType AmountType { get; set; }

        /// <summary>
        /// The coins for the next amount copies; 0 for none.
        /// </summary>
        public long CoinCost(int amount)
        {
            long cost = 0;
            for (int copy = 0; copy < amount; copy++)
            {
                cost += CopyCost(_timesBought + copy);
            }
            return cost;
        }

        private long CopyCost(int copiesBoughtBefore)
        {
            return (long) Math.Round(_baseCost * (1.0 + _costIncreaseAmount * copiesBoughtBefore), MidpointRounding.AwayFromZero);
        }

        public override string ToString()
        {
            return string.Format("{0} card for {1} coins (bought {2} times)", CardName, CoinCost(1), _timesBought);
        }
    }
}
