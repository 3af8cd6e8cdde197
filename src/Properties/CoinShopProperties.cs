/*
 * Builds the coin shop's offers by pairing the coin amounts in "items" with the "diamondPrices"
 * entries at the same index.
 */
using System.Collections.Generic;

namespace MELROREN.Properties
{
    public class CoinShopProperties : BaseProperties
    {
        public CoinShopProperties () : base ("coinShop")
        {
        }

        /// <summary>
        /// One offer: how many coins are given and how many diamonds they cost.
        /// </summary>
        public struct CoinShopItem
        {
            public long CoinsAmount;
            public long PriceInDiamonds;
        }

        public List<CoinShopItem> CoinShopItems {
            get {
                List<long> items = Items;
                List<long> priceList = DiamondPrices;
                // A length mismatch is only logged; the loop stops at the shorter list, so 4 items
                // and 3 prices give 3 offers.
                if (items.Count != priceList.Count) {
                    UnityEngine.Debug.LogErrorFormat ("The amount of items ({0}) differs from the amount of diamond prices ({1}). I'm returning the largest possible list.", items.Count, priceList.Count);
                }
                List<CoinShopItem> shopItems = new List<CoinShopItem> ();
                for (int i = 0; i < items.Count && i < priceList.Count; i++) {
                    shopItems.Add (new CoinShopItem { CoinsAmount = items [i], PriceInDiamonds = priceList [i] });
                }
				return shopItems;
            }
        }

        private List<long> Items
        {
            get
            {
                return this.GetProperty<List<long>>("items", new List<long>());
            }
        }

        private List<long> DiamondPrices
        {
            get
            {
                return this.GetProperty<List<long>>("diamondPrices", new List<long>());
            }
        }
    }
}
