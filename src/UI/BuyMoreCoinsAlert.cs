/*
 * Offers a coin package in exchange for diamonds when the player lacks coins. SetData picks the
 * package; the buttons then show either buying or a route to the diamond shop. While the alert is
 * enabled it listens for currency changes, so the buttons switch when the diamond balance changes.
 */
using UnityEngine;
using UnityEngine.UI;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Controller;
using MELROREN.UI.Shop;
using MELROREN.Utilities;

using MELROREN.Track;

namespace MELROREN.UI {
    public class BuyMoreCoinsAlert : Alert {
        [SerializeField] private CoinShopItemPresenter coinShopItem;
        [SerializeField] private GameObject            buyButton;
        [SerializeField] private GameObject            notEnoughFundsButton;
        [SerializeField] private Text                  notEnoughFundsText;

        /// <summary>
        /// Package picked by SetData; UpdateButtons does nothing until it is set.
        /// </summary>
        private CoinShopItem _item;

        public event System.Action GotoShopEvent;

        public override bool Cancellable {
            get { return false; }
        }

        protected override void OnEnable() {
            base.OnEnable();
            RootController.Instance.Player.CurrenciesChangedEvent += OnCurrenciesChanged;
        }

        protected override void OnDisable() {
            base.OnDisable();
            RootController.Instance.Player.CurrenciesChangedEvent -= OnCurrenciesChanged;
        }

        private void OnCurrenciesChanged() {
            UpdateButtons();
        }

        public void SetData(long neededCoins) {
            // Shortfall to cover; it is zero or negative if the player already has enough.
            long coinsToGetUpTo = neededCoins - Controller.RootController.Instance.Player.Coins;
            CoinShopItem correctPackage = null;
            CoinShopItem biggestPackage = null;
            foreach(CoinShopItem item in Controller.RootController.Instance.ShopController.CoinItems) {
                if(biggestPackage == null || biggestPackage.CoinsAmount < item.CoinsAmount) {
                    biggestPackage = item;
                }
                // Picks the smallest package that covers the shortfall, and the biggest one if
                // none does. With a shortfall of 300 and packages of 100, 400 and 1000 coins, 400
                // is chosen; with a shortfall of 2000, 1000 is chosen.
                if(item.CoinsAmount >= coinsToGetUpTo) {
                    if(correctPackage == null || item.CoinsAmount < correctPackage.CoinsAmount) {
                        correctPackage = item;
                    }
                }
            }
            if(correctPackage == null) correctPackage = biggestPackage;
            _item = correctPackage;
            coinShopItem.SetData(correctPackage, OnBuyClicked);
            TextLocalizer.SetOriginalText(notEnoughFundsText, Localization.Integer(_item.DiamondCost));
            UpdateButtons();
        }

        public void OnNotEnoughFundsClicked() {
            AlertController.Instance.Show<GenericAlert>((alert) => {
                alert.ConfigureAsSingleButtonAlert(
                    Localization.Key("get_more_diamonds_in_the_store"),
                    Localization.Key("visit_the_store"),
                    () => {
                        MELROREN.UI.ShopViewController.GotoDiamondSection();
                        // Raises GotoShopEvent after switching the shop to diamonds, then closes
                        // this alert.
                        EventTools.Fire(GotoShopEvent);
                        Hide();
                    });
                alert.Cancellable = false;
                alert.CloseButtonEnabled = true;
            });
        }

        private void OnBuyClicked(CoinShopItem item) {
            Model.Player player = MELROREN.Controller.RootController.Instance.Player;
            // The purchase only goes through if the diamonds still cover the cost, but the alert
            // closes either way.
            if(player.Diamonds >= item.DiamondCost) {
                player.SpendDiamonds((int)item.DiamondCost);
                Controller.RootController.Instance.ShopController.PostProcessPurchase(item, string.Empty);
            }
            Hide();
        }

        private void UpdateButtons() {
            if(_item == null) return;
            Model.Player player = MELROREN.Controller.RootController.Instance.Player;
            buyButton.SetActive(player.Diamonds >= _item.DiamondCost);
            // Exactly one of the two buttons is shown; it follows the buy button's state.
            notEnoughFundsButton.SetActive(!buyButton.activeSelf);
        }
    }
}
