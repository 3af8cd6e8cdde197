using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXBERO.AlertSystem;
using MELROREN;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.IAP;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.UI;
using MELROREN.UI.Shop;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The shop as the main scene uses it: its alerts answered as a player would.
    /// </summary>
    public class ShopTests : IDisposable
    {
        private const string DiamondsProduct = "com.cardstudio.diamonds.100";

        private readonly string _resources = Resources.RootPath;
        private readonly string _copies = Path.Combine(Path.GetTempPath(), "shop-resources-" + Guid.NewGuid().ToString("N"));
        private TestGame _game;

        public void Dispose()
        {
            if (_game != null)
            {
                _game.Dispose();
            }
            Resources.RootPath = _resources;
            if (Directory.Exists(_copies))
            {
                Directory.Delete(_copies, true);
            }
        }

        private static Player Player
        {
            get { return RootController.Instance.Player; }
        }

        private static ShopController Shop
        {
            get { return RootController.Instance.ShopController; }
        }

        /// <summary>A new game with the game's alerts.</summary>
        private void StartGame()
        {
            _game = new TestGame();
            Host.Alerts.Root();
        }

        /// <summary>Starts again from the saved game; the alerts go with the old game.</summary>
        private void Restart()
        {
            _game.Restart();
            Host.Alerts.Root();
        }

        /// <summary>A new player's game started as the host starts it, on the shop tab.</summary>
        private ShopViewController OpenShopTab()
        {
            _game = new TestGame();
            RootController.Delete();
            TestGame.SaveBattleTutorialsFinished();
            TestGame.StartMain();
            return ShopTab();
        }

        /// <summary>The tab bar's store button, until the shop tab is up.</summary>
        private static ShopViewController ShopTab()
        {
            UnityEngine.Object.FindObjectOfType<TabBarController>().transform.Find("Buttons/StoreButton").GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunSeconds(1.0f);
            return Assert.IsType<ShopViewController>(NavigationController.Instance.CurrentView);
        }

        /// <summary>The shop item of the section showing that name; its price and its buy click.</summary>
        private static ShopItemPresenter Item(ShopViewController shop, string section, string name)
        {
            return shop.transform.Find(section).GetComponentsInChildren<ShopItemPresenter>().Single(item => Label(item, "nameText") == name);
        }

        private static string Label(Component item, string name)
        {
            return item.transform.Find(name).GetComponent<Text>().text;
        }

        private static ShopCardPresenter CardTile(ShopViewController shop, CardProperties.CardRarity rarity)
        {
            return shop.transform.Find("Cards").GetComponentsInChildren<ShopCardPresenter>().First(tile => tile.Card.Rarity == rarity);
        }

        /// <summary>Presses a buy button of the card alert that is up.</summary>
        private static void PressCardAlertButton(string name)
        {
            PurchaseCardAlert alert = AlertController.Instance.GetAlert<PurchaseCardAlert>();
            Assert.Equal(AlertStatus.Shown, alert.Status);
            TestGame.Press(alert, name);
        }

        /// <summary>Checks the generic alert's question and presses its button of that label ("Yes", "No", "OK").</summary>
        private static void Answer(string message, string label)
        {
            GenericAlert alert = AlertController.Instance.GetAlert<GenericAlert>();
            Assert.Equal(AlertStatus.Shown, alert.Status);
            Assert.Equal(message, alert.transform.Find("Message").GetComponent<Text>().text);
            CloudSaveTests.Answer(alert, label);
            EngineLoop.Frame();
        }

        private static CardShopItem CardOnSale(CardProperties.CardRarity rarity)
        {
            return Shop.CardItems.First(item => new CardProperties(item.CardName).Rarity == rarity);
        }

        [Fact]
        public void TheShopTabSellsCardsForCoinsAndCoinsForDiamondsAndRefusesShortBalances()
        {
            ShopViewController shop = OpenShopTab();
            Assert.Equal(200, Player.Coins);
            Assert.Equal(20, Player.Diamonds);
            Assert.Equal(3, shop.transform.Find("Cards").childCount);

            // Five copies of the common on sale cost 10 + 15 + 20 + 25 + 30 coins.
            PlayerCard common = CardTile(shop, CardProperties.CardRarity.Common).Card;
            long copies = common.Progress;
            ShopCardPresenter commonTile = CardTile(shop, CardProperties.CardRarity.Common);
            TestGame.Press(commonTile, commonTile.name);
            // One copy short of the next level, the alert offers to buy the copies needed.
            PurchaseCardAlert cardAlert = AlertController.Instance.GetAlert<PurchaseCardAlert>();
            Button buyX = cardAlert.GetComponentsInChildren<Button>(true).Single(button => button.name == "buyXButton");
            Assert.True(buyX.gameObject.activeInHierarchy);
            PressCardAlertButton("buyFiveButton");
            Answer("Buy for 100 coins?", "Yes");
            Assert.Equal(100, Player.Coins);
            Assert.Equal(copies + 5, common.Progress);
            Assert.Equal(AlertStatus.Hidden, cardAlert.Status);
            // With its copies complete, it offers none.
            commonTile = CardTile(shop, CardProperties.CardRarity.Common);
            TestGame.Press(commonTile, commonTile.name);
            Assert.False(buyX.gameObject.activeInHierarchy);
            cardAlert.Hide();
            EngineLoop.RunSeconds(1.0f);

            // Five rares would cost 1000 coins: refused, and the card alert stays up until closed.
            PlayerCard rare = CardTile(shop, CardProperties.CardRarity.Rare).Card;
            long rareCopies = rare.Progress;
            ShopCardPresenter rareTile = CardTile(shop, CardProperties.CardRarity.Rare);
            TestGame.Press(rareTile, rareTile.name);
            Assert.Equal(Color.red, cardAlert.transform.Find("buyFiveButtoncostText").GetComponent<Text>().color);
            PressCardAlertButton("buyFiveButton");
            Answer("You need more coins.", "OK");
            Assert.Equal(100, Player.Coins);
            Assert.Equal(rareCopies, rare.Progress);
            cardAlert.Hide();
            EngineLoop.RunSeconds(1.0f);

            // 1000 coins cost 60 diamonds: refused with 20, bought with 120.
            ShopItemPresenter coins = Item(shop, "Coins", "1000 coins");
            Assert.Equal("60 diamonds", Label(coins, "priceText"));
            TestGame.Press(coins, "OnBuyClicked");
            Answer("You need more diamonds.", "OK");
            Assert.Equal(20, Player.Diamonds);
            Player.AddDiamonds(100);
            TestGame.Press(coins, "OnBuyClicked");
            Answer("Buy for 60 diamonds?", "Yes");
            Assert.Equal(1100, Player.Coins);
            Assert.Equal(60, Player.Diamonds);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TheDiamondSectionListsTheStoresProductsWhosePurchaseFailsUnpaidAndOncePaidGivesItsDiamondsOnce()
        {
            ShopViewController shop = OpenShopTab();
            // The store's products are the pricepoints' diamond products, at their default prices.
            Assert.Equal(new[] { "100 diamonds", "550 diamonds", "1200 diamonds" },
                shop.transform.Find("Diamonds").GetComponentsInChildren<ShopItemPresenter>().Select(item => Label(item, "nameText")));
            ShopItemPresenter diamonds = Item(shop, "Diamonds", "100 diamonds");
            Assert.StartsWith("0.99", Label(diamonds, "priceText"));

            TestGame.Press(diamonds, "OnBuyClicked");
            Answer("Purchase failed", "OK");
            Assert.Equal(20, Player.Diamonds);
            Assert.Empty(IAPPurchaseDatabase.GetAllEntries());

            UnityPurchasing.SucceedNextPurchaseForTest(DiamondsProduct);
            TestGame.Press(diamonds, "OnBuyClicked");
            Answer("You bought " + DiamondsProduct + ".", "OK");
            Assert.Equal(120, Player.Diamonds);
            IAPPurchaseDatabase.Entry order = Assert.Single(IAPPurchaseDatabase.GetAllEntries());
            Assert.Equal(DiamondsProduct, order.ProductId);
            Assert.True(order.Consumed);

            // The paid answer was for that one purchase only.
            TestGame.Press(diamonds, "OnBuyClicked");
            Answer("Purchase failed", "OK");
            TestGame.StartMain();
            Assert.Equal(120, Player.Diamonds);
            Assert.True(Assert.Single(IAPPurchaseDatabase.GetAllEntries()).Consumed);
        }

        [Fact]
        public void PackDiscountsHalveThePriceUntilBoughtOrTheirTimeIsUp()
        {
            ShopViewController shop = OpenShopTab();
            Player.AddDiamonds(1000);
            // The list is filled again at each change of a discount.
            Func<string, string> price = pack => Label(Item(shop, "CardPacks", pack + " pack"), "priceText");

            // A timed discount halves every pack's price in the list; the pack bought loses it and opens
            // in the pack view, the others keep it, after a restart too.
            RootController.Instance.CardPackDiscountController.EnableTimedDiscounts(2f);
            EngineLoop.Frame();
            Assert.Equal("30 diamonds", price("Gold"));
            TestGame.Press(Item(shop, "CardPacks", "Gold pack"), "OnBuyClicked");
            Answer("Buy for 30 diamonds?", "Yes");
            // The pack may hold diamonds of its own.
            Assert.Equal(30, RootController.Instance.GameStats.DiamondsSpent);
            EngineLoop.RunSeconds(1.0f);
            Assert.IsType<CardPackView>(NavigationController.Instance.CurrentView);
            EngineLoop.ApplicationPause(true);
            TestGame.StartMain();
            shop = ShopTab();
            Assert.Equal("60 diamonds", price("Gold"));
            Assert.Equal("75 diamonds", price("Platinum"));

            // A one-time discount ends for every pack at the first discounted pack bought; coins do not end it.
            CardPackDiscountController discounts = RootController.Instance.CardPackDiscountController;
            discounts.EnableOneTimeDiscounts();
            EngineLoop.Frame();
            TestGame.Press(Item(shop, "Coins", "1000 coins"), "OnBuyClicked");
            Answer("Buy for 60 diamonds?", "Yes");
            Assert.Equal("30 diamonds", price("Gold"));
            TestGame.Press(Item(shop, "CardPacks", "Titanium pack"), "OnBuyClicked");
            Answer("Buy for 200 diamonds?", "Yes");
            Assert.False(discounts.DiscountsAreAvailable);

            // The timed handler the game starts ends a timed discount once its time is up.
            discounts.EnableTimedDiscounts(0f);
            EngineLoop.RunSeconds(1.5f);
            Assert.False(discounts.DiscountsAreAvailable);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>Game data whose card shop has its legendary day on the given day and new cards every so many seconds.</summary>
        private void UseLegendaryDay(DayOfWeek day, int newCardsEverySeconds = 86400)
        {
            string copy = Path.Combine(_copies, Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(_resources, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, Path.GetRelativePath(_resources, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string properties = Path.Combine(copy, "properties.txt");
            // The data counts from Monday = 0.
            int index = ((int)day + 6) % 7;
            File.WriteAllText(properties, File.ReadAllText(properties).Replace("cardShop.legendaryDay=5", "cardShop.legendaryDay=" + index)
                .Replace("cardShop.newCardsEverySeconds=86400", "cardShop.newCardsEverySeconds=" + newCardsEverySeconds));
            Resources.RootPath = copy;
        }

        [Fact]
        public void TheLegendaryDayOffersALegendaryOnceOneIsReachedUntilMidnight()
        {
            UseLegendaryDay(DateTime.Now.DayOfWeek);
            StartGame();
            // No legendary found and none in reach: a common, as on any day.
            Assert.False(Shop.IsTodayLegendaryDay);
            Assert.Equal(3, Shop.CardItems.Count);
            CardOnSale(CardProperties.CardRarity.Common);

            // The territory of the legendaries reached: a legendary in place of the common.
            RootController.Instance.CampaignController.GetTerritory(1).Unlock();
            Shop.UpdateCardsIfNecessary();
            Assert.True(Shop.IsStateInLegendaryDay);
            CardOnSale(CardProperties.CardRarity.Legendary);
            Assert.Equal(DateTime.Today.ToUniversalTime().AddDays(1), Shop.CardsValidUntilUtc);

            // Seen once per selection; the flag is kept with it.
            int seenChanges = 0;
            Shop.CardsSeenByPlayerChangedEvent += () => seenChanges++;
            Assert.False(Shop.LegendaryCardsSeenByPlayer);
            Shop.LegendaryCardsSeenByPlayer = true;
            Shop.LegendaryCardsSeenByPlayer = true;
            Assert.Equal(1, seenChanges);
            List<string> selection = Shop.CardItems.Select(item => item.CardName).ToList();
            Restart();
            Assert.Equal(selection, Shop.CardItems.Select(item => item.CardName));
            Assert.True(Shop.LegendaryCardsSeenByPlayer);

            // Once the day is over the legendary selection goes, whatever time it had left.
            UseLegendaryDay(DateTime.Now.AddDays(1).DayOfWeek);
            Restart();
            Assert.False(Shop.IsStateInLegendaryDay);
            Assert.DoesNotContain(Shop.CardItems, item => new CardProperties(item.CardName).Rarity == CardProperties.CardRarity.Legendary);
            Assert.False(Shop.LegendaryCardsSeenByPlayer);
        }

        [Fact]
        public void AnIntervalShorterThanTheTimeSinceMidnightKeepsTheCardsUntilItsNextStep()
        {
            UseLegendaryDay(DateTime.Now.AddDays(1).DayOfWeek, 60);
            StartGame();
            Assert.InRange(Shop.CardsValidUntilUtc, DateTime.UtcNow, DateTime.UtcNow.AddSeconds(60));
            List<string> selection = Shop.CardItems.Select(item => item.CardName).ToList();
            Shop.UpdateCardsIfNecessary();
            Assert.Equal(selection, Shop.CardItems.Select(item => item.CardName));
        }
    }
}
