using IXBERO.Localization;
using MELROREN.Controller;
using MELROREN.IAP;
using MELROREN.UI.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    /// <summary>
    /// The shop tab; other screens open it scrolled to its coin or diamond section. It lists
    /// ShopController's items (card packs, coins, cards, and diamonds once the store's products
    /// are known), keeps the lists in step while enabled, and a tap on an item buys it.
    /// </summary>
    public class ShopViewController : ViewController
    {
        [SerializeField]
        private ScrollToPosition scroller = null;

        [SerializeField]
        private RectTransform coinSection = null;

        [SerializeField]
        private RectTransform diamondSection = null;

        [SerializeField]
        private RectTransform cardPackSection = null;

        [SerializeField]
        private Transform cardPackList = null;

        [SerializeField]
        private Transform coinList = null;

        [SerializeField]
        private Transform cardList = null;

        [SerializeField]
        private Transform diamondList = null;

        [SerializeField]
        private ShopItemPresenter itemPrefab = null;

        /// <summary>
        /// A card tile: the card's presenter with a button on the same object.
        /// </summary>
        [SerializeField]
        private ShopCardPresenter cardPrefab = null;

        public override string ViewName
        {
            get { return Constants.VIEW_SHOP; }
        }

        private static ShopController Shop
        {
            get { return RootController.Instance.ShopController; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Shop.CardShopItemsChangedEvent += FillCards;
            Shop.IAPProductsAvailableEvent += FillDiamonds;
            RootController.Instance.CardPackDiscountController.PackDiscountChangedEvent += OnPackDiscountChanged;

            FillCardPacks();
            FillCoins();
            FillCards();
            FillDiamonds();
            // A selection that expired while the shop was away is replaced, which fills the cards again.
            Shop.UpdateCardsIfNecessary();
        }

        protected override void OnDisable()
        {
            RootController.Instance.CardPackDiscountController.PackDiscountChangedEvent -= OnPackDiscountChanged;
            Shop.IAPProductsAvailableEvent -= FillDiamonds;
            Shop.CardShopItemsChangedEvent -= FillCards;
            base.OnDisable();
        }

        protected override void OnShown()
        {
            // The tab bar's legendary badge shows until the player has seen the shop's cards.
            Shop.LegendaryCardsSeenByPlayer = true;
        }

        private void OnPackDiscountChanged(CardPacks.CardPackType packType)
        {
            FillCardPacks();
        }

        private void FillCardPacks()
        {
            Clear(cardPackList);
            foreach (CardPackShopItem item in Shop.CardPackItems)
            {
                Instantiate(itemPrefab, cardPackList).SetData(item, CalrofenLocalizations.GetCardPackName(item.CardPackType),
                    Localization.Format(Localization.Key("n_diamonds"), Localization.Integer(item.DiamondsCost)), Buy);
            }
        }

        private void FillCoins()
        {
            Clear(coinList);
            foreach (CoinShopItem item in Shop.CoinItems)
            {
                Instantiate(itemPrefab, coinList).SetData(item, Localization.Format(Localization.Key("n_coins"), Localization.Integer(item.CoinsAmount)),
                    Localization.Format(Localization.Key("n_diamonds"), Localization.Integer(item.DiamondCost)), Buy);
            }
        }

        private void FillCards()
        {
            Clear(cardList);
            foreach (CardShopItem item in Shop.CardItems)
            {
                ShopCardPresenter card = Instantiate(cardPrefab, cardList);
                card.SetCard(RootController.Instance.Player.GetCardByName(item.CardName));
                CardShopItem cardItem = item;
                card.GetComponent<Button>().onClick.AddListener(() => Buy(cardItem));
            }
        }

        /// <summary>
        /// Empty until the store has answered with its products.
        /// </summary>
        private void FillDiamonds()
        {
            Clear(diamondList);
            foreach (IAPShopItem item in Shop.DiamondItems)
            {
                StoreProduct product = item.Product.StoreProduct;
                Instantiate(itemPrefab, diamondList).SetData(item,
                    Localization.Format(Localization.Key("n_diamonds"), Localization.Integer(item.Product.DiamondsAmount)),
                    Localization.Format("{0} {1}", Localization.Float((float)product.Price, 2), Localization.Literal(product.CurrencyCode)), Buy);
            }
        }

        private static void Clear(Transform list)
        {
            for (int i = list.childCount - 1; i >= 0; i -= 1)
            {
                Destroy(list.GetChild(i).gameObject);
            }
        }

        private static void Buy(ShopItem item)
        {
            Shop.TryPurchaseShopItem(item);
        }

        public static void GotoCoinSection()
        {
            Goto(shop => shop.coinSection);
        }

        public static void GotoDiamondSection()
        {
            Goto(shop => shop.diamondSection);
        }

        /// <summary>
        /// Scrolls the shown shop to its card packs, where the level-up discounts are.
        /// </summary>
        public void ScrollToCardPacks()
        {
            scroller.ScrollTo(cardPackSection);
        }

        /// <summary>
        /// Shows the shop and scrolls it so the section returned by getSection is in view.
        /// </summary>
        private static void Goto(System.Func<ShopViewController, RectTransform> getSection)
        {
            var shop = (ShopViewController)NavigationController.Instance.Show(Constants.VIEW_SHOP);
            RectTransform section = getSection(shop);
            if (shop.scroller != null && section != null)
            {
                shop.scroller.ScrollTo(section);
            }
        }
    }
}
