using UnityEngine;

namespace MELROREN.UI
{
    /// <summary>
    /// The shop tab; other screens open it scrolled to its coin or diamond section.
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

        public override string ViewName
        {
            get { return Constants.VIEW_SHOP; }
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
