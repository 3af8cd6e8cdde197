/*
 * Drives the cards tab of Main through its own UI, for a save that already lists every tutorial as
 * finished. Each test presses buttons by hierarchy path through TestGame.Press or onClick.Invoke,
 * then advances engine time with EngineLoop.RunSeconds or RunUntil so that transitions and alerts
 * settle. It then reads back shown text, active flags and the Player model. Cards, Deck and Names
 * turn a view's child transforms into the active card presenters and comma-joined names, so
 * ordered assertions compare plain strings. Every test ends by requiring EngineLoop.Exceptions to
 * be empty, so an exception thrown inside a frame fails the test even when every assertion passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXBERO.AlertSystem;
using IXBERO.Storage;
using MELROREN;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Tutorial;
using MELROREN.UI;
using MELROREN.UI.Shop;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The cards tab of Main as the host composes it (collection, decks, card info, upgrade, compare)
    /// for a player past the tutorials, and the alerts its screens show.
    /// </summary>
    public class CollectionTests : IDisposable
    {
        /// <summary>
        /// Set only by StartInMain, so it stays null for a test that fails before starting; Dispose
        /// checks it for that reason.
        /// </summary>
        private TestGame _game;

        /// <summary>
        /// xUnit makes a new instance per test and calls this after each one, so every test tears
        /// down only the game it started.
        /// </summary>
        public void Dispose()
        {
            if (_game != null)
            {
                _game.Dispose();
            }
        }

        /// <summary>
        /// Read afresh on each use from the root controller, so it always refers to the player of
        /// the game that is running now.
        /// </summary>
        private static Player Player
        {
            get { return RootController.Instance.Player; }
        }

        /// <summary>Starts the app as the host runs it until Main is up, for a player back after playing every tutorial.</summary>
        private void StartInMain()
        {
            // Order matters: the game is created and saved first so that Game storage holds a
            // Tutorial section. That section's FinishedTutorials list is then overwritten with
            // every tutorial name and saved back before Main starts, so Main loads a player with
            // no tutorial pending.
            _game = new TestGame();
            RootController.Instance.SaveAll();
            Dictionary<string, object> game = Storage.Load(StorageLifecycle.Game);
            ((Dictionary<string, object>)game["Tutorial"])["FinishedTutorials"] = new List<object>(TutorialController.Tutorials);
            Storage.Save(StorageLifecycle.Game, game);
            TestGame.StartMain();
        }

        /// <summary>Taps the cards button of the tab bar.</summary>
        private static CardCollectionViewController OpenCardsTab()
        {
            // The button is found by its path under the tab bar. One second of engine time lets
            // the navigation transition end, so that CurrentView is the cards view the cast
            // requires.
            UnityEngine.Object.FindObjectOfType<TabBarController>().transform.Find("Buttons/CardsButton").GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunSeconds(1.0f);
            return (CardCollectionViewController)NavigationController.Instance.CurrentView;
        }

        private static List<CollectionCardPresenter> Cards(Component view, string path)
        {
            // Only active children count, since hidden slots stay under the row. The list keeps
            // sibling order, which is the order shown on screen. A wrong path makes Find return
            // null and the Cast throw.
            return view.transform.Find(path).Cast<Transform>().Where(card => card.gameObject.activeSelf)
                .Select(card => card.GetComponent<CollectionCardPresenter>()).ToList();
        }

        private static List<CollectionCardPresenter> Deck(Component view)
        {
            // The battle deck spans two rows: the top row's cards come first, then the bottom
            // row's. A slot index used in PutInDeck and the tests therefore counts across both
            // rows.
            return Cards(view, "topBattleDeckRow").Concat(Cards(view, "bottomBattleDeckRow")).ToList();
        }

        private static string Names(IEnumerable<CollectionCardPresenter> cards)
        {
            // Joined with commas and no spaces, matching the expected strings the tests compare
            // against.
            return string.Join(",", cards.Select(card => card.Card.Name));
        }

        private static string Text(Component root, string path)
        {
            return root.transform.Find(path).GetComponent<Text>().text;
        }

        /// <summary>Opens the card's menu, then taps the menu's use button and the deck slot given.</summary>
        private static void PutInDeck(CardCollectionViewController view, CollectionCardPresenter card, int slot)
        {
            // The menu has to be open before its use button is active, hence the check. After use,
            // the view waits for a deck slot tap. The slot is read again from Deck because the
            // rows may have been rebuilt during the second of engine time.
            TestGame.Press(card, "cardButton");
            Assert.True(card.transform.Find("useButton").gameObject.activeSelf);
            TestGame.Press(card, "useButton");
            EngineLoop.RunSeconds(1.0f);
            TestGame.Press(Deck(view)[slot], "cardButton");
            EngineLoop.RunSeconds(1.0f);
        }

        /// <summary>Taps the card, then the button of its menu given (upgrade or info); both open the card's info.</summary>
        private static CardInfoViewController OpenInfo(CollectionCardPresenter card, string button)
        {
            // Both the upgrade and the info buttons lead to the same info view; the cast fails if
            // the navigation has not reached it after one second.
            TestGame.Press(card, "cardButton");
            Assert.True(card.transform.Find(button).gameObject.activeSelf);
            TestGame.Press(card, button);
            EngineLoop.RunSeconds(1.0f);
            return (CardInfoViewController)NavigationController.Instance.CurrentView;
        }

        [Fact]
        public void TheCardsTabShowsTheDeckTheCollectionAndTheCardsStillToFindSortsThemAndSwitchesDecks()
        {
            StartInMain();
            // A card added before the tab opens counts as newly added, which is what lights the
            // tab's badge checked next.
            Player.AddCard("sorceress", CardFoundSource.Shop);
            GameObject badge = UnityEngine.Object.FindObjectOfType<TabBarController>().transform.Find("Buttons/CardsButton/badgeRoot").gameObject;
            Assert.True(badge.activeSelf);
            CardCollectionViewController view = OpenCardsTab();

            // The deck by energy cost, the found card not in it, and the cards of the next territory locked.
            Assert.Equal("scout,wolf,acolyte,archer,footman,mystic,shieldbearer,knight", Names(Deck(view)));
            Assert.Equal("sorceress", Names(Cards(view, "collectionSection/cardsParent")));
            Assert.False(view.transform.Find("Battleground1").gameObject.activeSelf);
            // The first territory's section is inactive, so only the second territory's cards are
            // checked, all seven behind their lock overlay.
            List<CollectionCardPresenter> locked = Cards(view, "Battleground2/cardsParent");
            Assert.Equal("assassin,dragon,necromancer,phoenix,shaman,titan,troll", Names(locked));
            Assert.All(locked, card => Assert.True(card.transform.Find("lockOverlay").gameObject.activeSelf));

            // Seen once, the new card is shown to the player and its badge goes.
            Assert.True(view.transform.Find("clickCatcher").gameObject.activeSelf);
            // The click catcher blocks taps while the new card is presented. Two seconds lets that
            // presentation end, after which NewlyAddedCards is empty and the badge hidden.
            EngineLoop.RunSeconds(2.0f);
            Assert.False(view.transform.Find("clickCatcher").gameObject.activeSelf);
            Assert.Empty(Player.NewlyAddedCards);
            Assert.False(badge.activeSelf);

            // Each sort order, highest first for health, damage and damage per second; tapped again, reversed.
            var orders = new Dictionary<string, Func<PlayerCard, float>>
            {
                { "energyCostButton", card => card.EnergyCost }, { "deployTimeButton", card => card.DeploymentDurationInSeconds },
                { "healthButton", card => -card.Health }, { "attackTimeButton", card => card.AttackCooldownDurationInSeconds },
                { "damageButton", card => -card.Attack }, { "damagePerSecondButton", card => -card.DamagePerSecond },
            };
            // Iterating in reverse means the first press on each button always changes the order.
            // One press sorts ascending by the mapped value, a second press descending. Health,
            // damage and dps are negated so that ascending means highest first; for example,
            // healths 220 and 150 map to -220 and -150, and ascending puts the 220 card first.
            foreach (var order in orders.Reverse())
            {
                Button button = view.transform.Find("sortOrderController/" + order.Key).GetComponent<Button>();
                TestGame.Press(view.SortOrderController, order.Key);
                // Values are read from each presenter's Card after the press, so the displayed
                // order is compared with a sorted copy of itself.
                List<float> values = Deck(view).Select(card => order.Value(card.Card)).ToList();
                Assert.Equal(values.OrderBy(value => value), values);
                TestGame.Press(view.SortOrderController, order.Key);
                values = Deck(view).Select(card => order.Value(card.Card)).ToList();
                Assert.Equal(values.OrderByDescending(value => value), values);
            }

            // Deck B takes the sorceress in the slot tapped; deck A keeps its cards.
            TestGame.Press(view.DeckSelectionController, "DeckBButton");
            // Deck B is chosen first so the sorceress goes into deck B. The name at slot 2 is
            // recorded so that the card it displaces can be found in the collection afterwards.
            CollectionCardPresenter sorceress = Cards(view, "collectionSection/cardsParent")[0];
            string swapped = Deck(view)[2].Card.Name;
            PutInDeck(view, sorceress, 2);
            // Selecting deck B also makes it the player's active deck, index 1.
            Assert.Equal(1, Player.ActiveDeckIndex);
            Assert.Equal("sorceress", Deck(view)[2].Card.Name);
            Assert.Equal(swapped, Names(Cards(view, "collectionSection/cardsParent")));
            Assert.Contains(Player.ActiveBattleDeck, card => card.Name == "sorceress");
            // The preview card is gone once the placement ends.
            Assert.False(view.transform.Find("previewCardParent").gameObject.activeSelf);
            TestGame.Press(view.DeckSelectionController, "DeckAButton");
            // Switching back to deck A shows its cards unchanged, so a put changes only the
            // selected deck.
            Assert.DoesNotContain(Deck(view), card => card.Card.Name == "sorceress");
            Assert.Equal("sorceress", Names(Cards(view, "collectionSection/cardsParent")));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void CardInfoShowsTheStatsPerLevelAndAnUpgradeSpendsCoinsForXpUpToTheLevelUpAlert()
        {
            // The player starts at 16 XP, and the upgrade's 5 XP brings it to 21, the total
            // asserted below.
            StartInMain();
            Player.AddCard("footman", CardFoundSource.Shop);
            Player.AddXP(16);
            CardCollectionViewController view = OpenCardsTab();
            // The footman in the deck plus the added copy makes enough copies for the upgrade
            // button to be active.
            CardInfoViewController info = OpenInfo(Deck(view).Single(card => card.Card.Name == "footman"), "upgradeButton");

            // 20 damage every 3 seconds at level 1, 22 at level 2, where no upgrade is offered.
            Assert.Equal("6.7", Text(info, "damagePerSecondElement/valueField"));
            // The label shows the coin cost of the next upgrade.
            Assert.Equal("5", Text(info, "upgradeValueLabel"));
            Button upgrade = info.transform.Find("upgradeButton").GetComponent<Button>();
            Assert.True(upgrade.interactable);
            // Stats are rounded to one decimal: 20 / 3 = 6.67 shows as 6.7, and at the next level
            // 22 / 3 = 7.33 shows as 7.3.
            TestGame.Press(info, "ScrollLeft");
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal("7.3", Text(info, "damagePerSecondElement/valueField"));
            Assert.False(upgrade.interactable);
            // Scrolling back returns to the card's current level before the upgrade is pressed.
            TestGame.Press(info, "ScrollRight");
            EngineLoop.RunSeconds(1.0f);

            // The upgrade costs 5 coins and gives 5 XP, reaching level 2 of the player: 70 more health.
            long coins = Player.Coins;
            // The press changes the model at once: level, coins and XP are checked before any
            // engine time runs. Only the level-up alert needs the two seconds after.
            TestGame.Press(info, "upgradeButton");
            Assert.Equal(2, info.Card.Level);
            Assert.Equal(coins - 5, Player.Coins);
            Assert.Equal(21, Player.Experience);
            Assert.Equal(2, Player.Level);
            EngineLoop.RunSeconds(2.0f);
            LevelupAlert alert = AlertController.Instance.GetAlert<LevelupAlert>();
            Assert.Equal(AlertStatus.Shown, alert.Status);
            Assert.Equal("Level 2 reached!", Text(alert, "levelReachedText"));
            // The count-up field ends at the player's health for the new level: 1000 + 70 = 1070.
            Assert.Equal("1070", Text(alert, "healthAnimator/countUpField"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void CardInfoExplainsAStatAndATraitWhenTapped()
        {
            StartInMain();
            CardCollectionViewController view = OpenCardsTab();
            CardInfoViewController info = OpenInfo(Deck(view).Single(card => card.Card.Name == "shieldbearer"), "infoButton");
            // The alert is fetched before it shows so that its Status can be polled. RunUntil
            // advances frames until the condition holds or 2 seconds pass, and returns false on
            // timeout.
            TraitExplanationAlert explanation = AlertController.Instance.GetAlert<TraitExplanationAlert>();
            TestGame.Press(info.CurrentPresenter, "ExplainDamage");
            Assert.True(EngineLoop.RunUntil(() => explanation.Status == AlertStatus.Shown, 2.0f));
            // It must be fully hidden before the trait icon is tapped, or the second wait for
            // Shown would pass at once.
            explanation.Hide();
            Assert.True(EngineLoop.RunUntil(() => explanation.Status == AlertStatus.Hidden, 2.0f));

            // The first trait icon of the presenter for the level currently shown, pressed through
            // its own name as the path.
            TraitIconPresenter icon = info.CurrentPresenter.GetComponentsInChildren<TraitIconPresenter>().First();
            TestGame.Press(icon, icon.name);
            Assert.True(EngineLoop.RunUntil(() => explanation.Status == AlertStatus.Shown, 2.0f));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AnUpgradeIsRefusedWithoutTheCopiesAndShortOfCoinsOffersTheCoinsMissingForDiamonds()
        {
            StartInMain();
            CardCollectionViewController view = OpenCardsTab();
            CardInfoViewController info = OpenInfo(Deck(view).Single(card => card.Card.Name == "archer"), "infoButton");

            // One copy is short of the two level 2 takes: nothing is spent.
            long coins = Player.Coins;
            // The button is not interactable, yet it is pressed anyway to prove the press changes
            // neither level nor coins.
            Assert.False(info.transform.Find("upgradeButton").GetComponent<Button>().interactable);
            TestGame.Press(info, "upgradeButton");
            Assert.Equal(1, info.Card.Level);
            Assert.Equal(coins, Player.Coins);

            // With the copy but 2 coins of the 5, the red button offers the smallest coin package.
            Player.AddCard("archer", CardFoundSource.Shop);
            // Leaves exactly 2 coins, since Coins - (Coins - 2) = 2. The cast to int needs the
            // balance to fit in an int.
            Player.SpendCoins((int)coins - 2);
            // With enough copies but too few coins, the red button is shown and pressing it spends
            // nothing.
            Assert.True(info.transform.Find("redUpgradeButton").gameObject.activeSelf);
            TestGame.Press(info, "redUpgradeButton");
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal(1, info.Card.Level);
            Assert.Equal(2, Player.Coins);
            // The same alert object is used on both showings, so its Status reflects whichever
            // showing is current.
            BuyMoreCoinsAlert alert = AlertController.Instance.GetAlert<BuyMoreCoinsAlert>();
            Assert.Equal(AlertStatus.Shown, alert.Status);
            Assert.Equal("1000", Text(alert, "coinShopItem/coinsAmountText"));
            // Declined, it closes.
            TestGame.Press(alert, "CloseButton");
            Assert.True(EngineLoop.RunUntil(() => alert.Status == AlertStatus.Hidden, 2.0f));

            // Asked again, it costs 60 of the 20 diamonds: the way to the store in place of the buy
            // button, until diamonds arriving while the alert is open swap them; the buy gives the coins.
            TestGame.Press(info, "redUpgradeButton");
            EngineLoop.RunSeconds(1.0f);
            Transform shown = alert.transform;
            Assert.Equal("60", Text(alert, "notEnoughFundsText"));
            Assert.False(shown.Find("buyButton").gameObject.activeSelf);
            Assert.True(shown.Find("notEnoughFundsButton").gameObject.activeSelf);
            // 20 + 40 = 60, exactly the price. The alert reacts while it is open, swapping the
            // buttons without being reopened.
            Player.AddDiamonds(40);
            Assert.True(shown.Find("buyButton").gameObject.activeSelf);
            Assert.False(shown.Find("notEnoughFundsButton").gameObject.activeSelf);
            TestGame.Press(shown, "buyButton");
            EngineLoop.RunSeconds(0.5f);
            // 60 - 60 = 0 diamonds, and 2 + 1000 = 1002 coins, matching the package amount the
            // alert showed.
            Assert.Equal(0, Player.Diamonds);
            Assert.Equal(1002, Player.Coins);
            // Checked as not Shown rather than Hidden, since after half a second the alert may
            // still be hiding.
            Assert.NotEqual(AlertStatus.Shown, alert.Status);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ATabTappedWhileTheCardsTabStillOpensFromCardInfoLeavesCardInfoHidden()
        {
            StartInMain();
            CardInfoViewController info = OpenInfo(Deck(OpenCardsTab())[0], "infoButton");
            // Closing card info starts its return to the cards tab. The campaign tab is tapped in
            // the same frame, before any engine time runs that transition.
            TestGame.Press(info, "OnCloseClicked");
            UnityEngine.Object.FindObjectOfType<TabBarController>().transform.Find("Buttons/CampaignButton").GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunSeconds(1.0f);
            Assert.IsType<CampaignViewController>(NavigationController.Instance.CurrentView);
            // Card info must end both hidden and deactivated, not left active beneath the campaign
            // view.
            Assert.Equal(ViewStatus.Hidden, info.ViewStatus);
            Assert.False(info.gameObject.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void CardInfoOpenedAgainWhileTheTabBarSlidesBackInLeavesTheBarHidden()
        {
            StartInMain();
            CardCollectionViewController view = OpenCardsTab();
            TestGame.Press(OpenInfo(Deck(view)[0], "infoButton"), "OnCloseClicked");
            // A tenth of a second covers only part of the close, so the tab bar is still sliding
            // back in when info is opened again.
            EngineLoop.RunSeconds(0.1f);
            OpenInfo(Deck(view)[0], "infoButton");
            Assert.IsType<CardInfoViewController>(NavigationController.Instance.CurrentView);
            // IsFullyShown false means the bar's slide-in did not complete over the reopened info
            // view.
            Assert.False(TabBarController.Instance.IsFullyShown);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ACollectionCardIsComparedStatByStatWithADeckCardAndChosenTakesItsPlaceInTheDeck()
        {
            StartInMain();
            Player.AddCard("sorceress", CardFoundSource.Shop);
            CardCollectionViewController view = OpenCardsTab();
            // The sorceress is the only collection card, so index 0 is always it; compare is
            // reached from its info view.
            TestGame.Press(OpenInfo(Cards(view, "collectionSection/cardsParent")[0], "infoButton"), "OnCompareClicked");
            EngineLoop.RunSeconds(1.0f);
            var compare = (CardCompareViewController)NavigationController.Instance.CurrentView;

            // First the knight, of the same energy cost: its stats coloured against the sorceress's.
            Assert.Equal("Sorceress", Text(compare, "title"));
            string[] stats = { "energyCostText", "damageText", "healthText", "deployTimeText", "hitSpeedText", "dpsText" };
            // The dps figures follow from damage over hit speed: 40 / 3 = 13.3 for the sorceress
            // and 35 / 3 = 11.7 for the knight.
            Assert.Equal(new[] { "5", "40", "150", "2.0", "3.0", "13.3" }, stats.Select(stat => Text(compare, "cardStats/" + stat)));
            Assert.Equal(new[] { "5", "35", "220", "2.0", "3.0", "11.7" }, stats.Select(stat => Text(compare, "compareStats/" + stat)));
            // Each compareStats colour compares the deck card's value with the sorceress's: white
            // when equal, green when higher, red when lower. For example, damage 35 against 40 is
            // red, and health 220 against 150 is green.
            Assert.Equal(new[] { Color.white, Color.red, Color.green, Color.white, Color.white, Color.red },
                stats.Select(stat => compare.transform.Find("compareStats/" + stat).GetComponent<Text>().color));

            // Chosen: back in its info, used, and put in the knight's slot.
            TestGame.Press(compare, "OnCloseClicked");
            EngineLoop.RunSeconds(1.0f);
            TestGame.Press(NavigationController.Instance.CurrentView, "useButton");
            EngineLoop.RunSeconds(1.0f);
            Assert.Same(view, NavigationController.Instance.CurrentView);
            TestGame.Press(Deck(view)[7], "cardButton");
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal("sorceress", Deck(view)[7].Card.Name);
            Assert.DoesNotContain(Player.ActiveBattleDeck, card => card.Name == "knight");
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ASwapWhileTheCarouselStillSnapsComparesTheNewCardWithTheCardNowInItsPlace()
        {
            StartInMain();
            Player.AddCard("sorceress", CardFoundSource.Shop);
            TestGame.Press(OpenInfo(Cards(OpenCardsTab(), "collectionSection/cardsParent")[0], "infoButton"), "OnCompareClicked");
            EngineLoop.RunSeconds(1.0f);
            var compare = (CardCompareViewController)NavigationController.Instance.CurrentView;

            // From the knight to the mystic, swapped before the snap ends: the mystic beside the knight.
            TestGame.Press(compare, "ScrollRight");
            TestGame.Press(compare, "swapButton");
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal("Mystic", Text(compare, "title"));
            string[] stats = { "energyCostText", "damageText", "healthText", "deployTimeText", "hitSpeedText", "dpsText" };
            // These are the same numbers the knight showed in the previous test, so it is the
            // title that proves the mystic is now the card compared.
            Assert.Equal(new[] { "5", "35", "220", "2.0", "3.0", "11.7" }, stats.Select(stat => Text(compare, "compareStats/" + stat)));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
