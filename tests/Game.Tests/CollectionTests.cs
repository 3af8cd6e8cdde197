using System;
using System.Collections.Generic;
using IXBERO.AlertSystem;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.UI;
using MELROREN.UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The alert offering coins for diamonds when coins run short, as the main scene holds it.
    /// </summary>
    public class CollectionTests : IDisposable
    {
        private TestGame _game;

        public void Dispose()
        {
            if (_game != null)
            {
                _game.Dispose();
            }
        }

        private static T MakeChild<T>(string name, Transform parent) where T : Component
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent);
            return go.AddComponent<T>();
        }

        private static BuyMoreCoinsAlert MakeBuyMoreCoinsAlertPrefab()
        {
            BuyMoreCoinsAlert alert = Host.Alerts.MakeAlertPrefab<BuyMoreCoinsAlert>("BuyMoreCoinsAlert");
            CoinShopItemPresenter item = MakeChild<CoinShopItemPresenter>("CoinShopItem", alert.transform);
            Host.Scenes.SetField(item, "coinsAmountText", MakeChild<Text>("Coins", item.transform));
            Host.Scenes.SetField(item, "diamondCostText", MakeChild<Text>("Cost", item.transform));
            Host.Scenes.SetField(alert, "coinShopItem", item);
            Host.Scenes.SetField(alert, "buyButton", MakeChild<RectTransform>("Buy", alert.transform).gameObject);
            Host.Scenes.SetField(alert, "notEnoughFundsButton", MakeChild<RectTransform>("NotEnoughFunds", alert.transform).gameObject);
            Host.Scenes.SetField(alert, "notEnoughFundsText", MakeChild<Text>("NotEnoughFundsText", alert.transform));
            return alert;
        }

        [Fact]
        public void BuyMoreCoinsOffersThePackageCoveringTheShortfallAndBuysItOnceDiamondsSuffice()
        {
            _game = new TestGame();
            AlertController controller = Host.Alerts.MakeController(MakeBuyMoreCoinsAlertPrefab());

            Player player = RootController.Instance.Player;
            player.SpendDiamonds((int)player.Diamonds);
            player.AddDiamonds(100);
            long coins = player.Coins;

            // 2000 short: 1000 coins (60) is too few, 5500 (300) is the smallest that covers it.
            BuyMoreCoinsAlert alert = null;
            controller.Show<BuyMoreCoinsAlert>(a =>
            {
                alert = a;
                a.SetData(coins + 2000);
            });
            EngineLoop.RunSeconds(0.5f);
            Transform shown = alert.transform;
            Assert.Equal("5500", shown.Find("CoinShopItem/Coins").GetComponent<Text>().text);
            Assert.Equal("300", shown.Find("NotEnoughFundsText").GetComponent<Text>().text);
            Assert.False(shown.Find("Buy").gameObject.activeSelf);
            Assert.True(shown.Find("NotEnoughFunds").gameObject.activeSelf);

            // Diamonds arriving while the alert is open swap the buttons.
            player.AddDiamonds(250);
            Assert.True(shown.Find("Buy").gameObject.activeSelf);
            Assert.False(shown.Find("NotEnoughFunds").gameObject.activeSelf);

            shown.Find("CoinShopItem").GetComponent<CoinShopItemPresenter>().OnBuyClicked();
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(50, player.Diamonds);
            Assert.Equal(coins + 5500, player.Coins);
            Assert.NotEqual(AlertStatus.Shown, alert.Status);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
