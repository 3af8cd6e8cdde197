using System;
using MELROREN.CardPacks;
using MELROREN.Controller;

namespace MELROREN.UI.Shop
{
    /// <summary>
    /// A card pack bought with diamonds and opened at once. While CardPackDiscountController gives
    /// the pack a discount, the price is lowered by it (rounded up), and that is what is charged.
    /// </summary>
    public class CardPackShopItem : ShopItem
    {
        private readonly long _fullDiamondsCost;

        internal CardPackShopItem(CardPackType cardPackType, long diamondsCost)
        {
            CardPackType = cardPackType;
            _fullDiamondsCost = diamondsCost;
        }

        public CardPackType CardPackType { get; private set; }

        public long DiamondsCost
        {
            get { return (long) Math.Ceiling(_fullDiamondsCost * (1.0 - Discount)); }
        }

        private float Discount
        {
            get
            {
                CardPackDiscountController discounts = RootController.Instance.CardPackDiscountController;
                return discounts != null ? discounts.GetDiscount(CardPackType) : 0f;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} card pack for {1} diamonds", CardPackType, DiamondsCost);
        }
    }
}
