/*
 * Drives the player model through a test game built for each test: experience and levels, coin and
 * diamond spending with its statistics, deck choice kept across a restart, card copies and
 * upgrades, and loading a save that names a card the catalogue lacks. Each test reads the player
 * through the root controller, and xUnit disposes the game after every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using Xunit;

namespace Game.Tests
{
    public class PlayerTests : IDisposable
    {
        private readonly TestGame _game = new TestGame();

        private static Player Player
        {
            get { return RootController.Instance.Player; }
        }

        public void Dispose()
        {
            _game.Dispose();
        }

        [Fact]
        public void ExperienceRaisesTheLevelAndItsHealthAndSpendingIsRefusedWhenShort()
        {
            var levels = new System.Collections.Generic.List<int>();
            Player.LevelChangedEvent += (from, to) => levels.Add(to);

            // Nineteen experience points keep level 1, and the twentieth reaches level 2, whose
            // maximum health is 1070.
            Player.AddXP(19);
            Assert.Equal(1, Player.Level);
            Player.AddXP(1);
            Assert.Equal(2, Player.Level);
            Assert.Equal(1070, Player.MaxHealth);
            // One level a call, however much experience is added.
            Player.AddXP(1000);
            Assert.Equal(3, Player.Level);
            Assert.Equal(new[] { 2, 3 }, levels);

            // Coins start at 200, so spending 150 leaves 50 and the request for 51 is refused.
            // Diamonds behave the same way: from 20, the request for 21 fails and the one for 20
            // succeeds.
            Player.SpendCoins(150);
            Player.SpendCoins(51);
            Assert.Equal(50, Player.Coins);
            Player.SpendDiamonds(21);
            Player.SpendDiamonds(20);
            Assert.Equal(0, Player.Diamonds);
            // Only the spends that went through are counted: 150 coins and 20 diamonds.
            Assert.Equal(150, RootController.Instance.GameStats.CoinsSpent);
            Assert.Equal(20, RootController.Instance.GameStats.DiamondsSpent);
        }

        [Fact]
        public void ADeckIsSelectedChangedAndKeptAfterARestart()
        {
            Player.EnsureDeckSizes();
            Player.AddCard("troll", CardFoundSource.Shop);
            PlayerCard troll = Player.GetCardByName("troll");
            PlayerCard footman = Player.GetCardByName("footman");
            // Selecting deck 1 makes BattleDeckB the deck being edited, so the swap below changes
            // it and leaves deck A as it was.
            Player.SelectDeck(1);
            Assert.Equal(1, Player.ActiveDeckIndex);
            Player.PutCardInBattleDeck(troll, footman);
            Assert.Contains(troll, Player.BattleDeckB);
            Assert.DoesNotContain(footman, Player.BattleDeckB);
            Assert.Contains(footman, Player.BattleDeckA);
            // An index past the decks is ignored, and deck 1 stays active.
            Player.SelectDeck(3);
            Assert.Equal(1, Player.ActiveDeckIndex);

            _game.Restart();
            Assert.Equal(1, Player.ActiveDeckIndex);
            Assert.Contains("troll", Player.ActiveBattleDeck.Select(card => card.Name));
        }

        [Fact]
        public void ACardLevelsUpWithEnoughCopiesAndIsUpgradableOnlyWithEnoughCoins()
        {
            Player.AddCard("archer", CardFoundSource.Campaign);
            PlayerCard archer = Player.GetCardByName("archer");
            // One copy gives progress 1, which is not enough for level 2, so LevelUp leaves the
            // level at 1.
            Assert.Equal(1, archer.Progress);
            Assert.False(archer.CanLevelUp());
            archer.LevelUp();
            Assert.Equal(1, archer.Level);

            // Two more copies bring progress to 3, which allows the upgrade at a cost of 5 coins.
            Player.AddCard("archer", CardFoundSource.Campaign, 2);
            Assert.True(archer.CanLevelUp());
            Assert.Equal(5, archer.UpgradeCostCoins);
            Assert.Contains(archer, Player.GetUpgradableCards());
            // Leaving 4 coins, one short of the cost, takes the archer off the upgradable list.
            Player.SpendCoins((int)Player.Coins - 4);
            Assert.DoesNotContain(archer, Player.GetUpgradableCards());

            // The level takes the copies it needs, as the projection of the level it can reach counts them.
            Assert.Equal(2, archer.CanLevelUpTo());
            archer.LevelUp();
            Assert.Equal(2, archer.Level);
            // Level 2 used two of the three copies, leaving progress 1, and raised the attack to
            // 13.
            Assert.Equal(1, archer.Progress);
            Assert.Equal(13, archer.Attack);
        }

        [Fact]
        public void ASavedCardNoLongerInTheCatalogueLeavesTheCardsAfterItFound()
        {
            Player.AddCard("troll", CardFoundSource.Shop);
            // The save's found list gets an extra entry naming a card that the catalogue does not
            // list.
            var save = Player.Serialize();
            ((List<object>)save["FoundCollection"]).Add(new Dictionary<string, object> { { "Name", "apprentice" } });

            var loaded = new Player(save);
            Assert.DoesNotContain(loaded.NotFoundCardCollection, card => card.Name == "troll");
            // The found and not-found collections together hold one more card than the catalogue
            // names.
            Assert.Equal(CardProperties.AllCardNames.Count + 1, loaded.FoundCardCollection.Count + loaded.NotFoundCardCollection.Count);
        }
    }
}
