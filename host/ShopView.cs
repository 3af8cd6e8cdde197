// What the Main scene's shop tab holds besides what Scenes.Wire gives it: its sections, each the
// list its items are shown in.
using MELROREN.UI;
using MELROREN.UI.Shop;
using UnityEngine;
using static Host.Scenes;

namespace Host
{
    public static class ShopView
    {
        /// <summary>The card pack, coin, card and diamond sections; all but the cards' are scrolled to.</summary>
        public static void Compose(ShopViewController shop)
        {
            SetField(shop, "cardPackSection", Section(shop, "CardPacks"));
            SetField(shop, "cardPackList", shop.transform.Find("CardPacks"));
            SetField(shop, "coinSection", Section(shop, "Coins"));
            SetField(shop, "coinList", shop.transform.Find("Coins"));
            SetField(shop, "cardList", Section(shop, "Cards"));
            SetField(shop, "diamondSection", Section(shop, "Diamonds"));
            SetField(shop, "diamondList", shop.transform.Find("Diamonds"));
            // A card tile is a button as a whole; another tile's buy button is its own.
            shop.transform.root.Find("Prefabs/cardPrefab").gameObject.AddComponent<UnityEngine.UI.Button>();
            ShopItemPresenter item = GetField<ShopItemPresenter>(shop, "itemPrefab");
            Join(item, item.OnBuyClicked);
        }

        private static RectTransform Section(ShopViewController shop, string name)
        {
            GameObject section = new GameObject(name, typeof(RectTransform));
            section.transform.SetParent(shop.transform);
            return (RectTransform)section.transform;
        }
    }
}
