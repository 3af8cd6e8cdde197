/*
 * Reads the shipped game data through the typed property classes and checks known numbers. It then
 * checks the conversions and defaults of the generic property reader, and finally the
 * per-battleground lists and the logging of missing keys. Tests that use the typed classes first
 * reset the engine loop and create the root controller. The reader test switches to a
 * comma-decimal culture and restores it in a finally block, because the culture setting is shared
 * by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.Properties;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PropertiesTests
    {
        [Fact]
        public void TypedPropertiesReadTheShippedGameData()
        {
            EngineLoop.Reset();
            RootController.Create();

            var archer = new CardProperties("archer");
            Assert.True(archer.Exists);
            Assert.Equal(CardProperties.CardRarity.Common, archer.Rarity);
            // The archer's attack at level 3 is 14. Its extra attack directions begin at level 2
            // and are left, right and middle.
            Assert.Equal(14, archer.GetAttackAtLevel(3));
            Assert.False(archer.HasTraitAtLevel(CardProperties.Trait.MultipleAttackDirections, 1));
            Assert.True(archer.HasTraitAtLevel(CardProperties.Trait.MultipleAttackDirections, 2));
            Assert.Equal(new[] { CardProperties.Direction.Left, CardProperties.Direction.Right, CardProperties.Direction.Middle },
                archer.GetAttackDirectionsAtLevel(2));
            Assert.Contains("archer", CardProperties.AllCardNames);
            // The tutorial card exists but is kept out of the list of all card names.
            Assert.DoesNotContain("tutorial_footman", CardProperties.AllCardNames);
            Assert.True(new CardProperties("tutorial_footman").Exists);

            // Every trait is on some card, and every per-level list covers the card's levels.
            var traits = new HashSet<CardProperties.Trait>();
            foreach (CardProperties card in CardProperties.AllCardProperties)
            {
                traits.UnionWith(card.Traits);
                Assert.True(card.GetAttackAtLevel(card.MaxLevel) > 0 && card.GetHealthAtLevel(card.MaxLevel) > 0);
                Assert.True(card.GetCardsNeededForLevel(card.MaxLevel) > 0);
            }
            // Traits are collected from cards, so a count one below the enum size means exactly
            // one trait value is carried by no card.
            Assert.Equal(Enum.GetValues(typeof(CardProperties.Trait)).Length - 1, traits.Count);

            var player = new PlayerProperties();
            Assert.Equal(10, player.MaxLevel);
            Assert.Equal(200, player.StartCoins);
            Assert.Equal(8, player.DefaultDeckCardNames.Count);
            Assert.All(player.DefaultDeckCardNames, name => Assert.True(new CardProperties(name).Exists));

            // Zero-based territory 0, checkpoint 2 reads as territory 1, checkpoint 3. Its
            // opponent has the same health as a player at level 3.
            var boss = new CheckpointProperties(0, 2);
            Assert.Equal(1, boss.TerritoryNumber);
            Assert.Equal(3, boss.CheckpointNumber);
            Assert.True(boss.HasFirstVictoryReward);
            Assert.Equal(player.GetPlayerHealthAtLevel(3), boss.OpponentHealth);
            // The leading "properties." is removed from the identifier to give the base key.
            Assert.Equal("campaign_1_3", CheckpointProperties.CreateFromIdentifier("properties.campaign_1_3").BaseKey);
            // The first three checkpoints of the first two territories each field eight opponent
            // cards with eight matching levels, all of them known card names.
            for (int territory = 0; territory < 2; territory++)
            {
                for (int checkpoint = 0; checkpoint < 3; checkpoint++)
                {
                    var opponent = new CheckpointProperties(territory, checkpoint);
                    Assert.Equal(8, opponent.OpponentCards.Count);
                    Assert.Equal(8, opponent.OpponentCardsLevels.Count);
                    Assert.All(opponent.OpponentCards, name => Assert.True(new CardProperties(name).Exists));
                }
            }

            Assert.Equal(100, new CardShopProperties().GetCardCostForRarity(CardProperties.CardRarity.Rare));
            Assert.Equal(DayOfWeek.Saturday, new CardShopProperties().LegendaryDay);
            Assert.Equal(300, new CoinShopProperties().CoinShopItems[1].PriceInDiamonds);
            Assert.Equal("$4.99", new PricepointsProperties().DefaultPricepoints["com.cardstudio.diamonds.550"]);
            Assert.Equal(20, new PvpProperties().VictoryTrophyCount);
            Assert.Equal(20, new PvpRewardProperties().GetChestOpenCost(1));
            Assert.Equal(0.07f, new PvpRewardProperties().EpicCardChance);
            // The shipped data lists no version lock dates; the start tests add one to a copy of
            // the data.
            Assert.Empty(new GameProperties().VersionLockDates());
            Assert.True(new CardPackProperties(CardPackType.Gold).IsAvailable);
            Assert.Equal(TimeSpan.FromHours(8), new CardPackProperties(CardPackType.Gold).OpeningTime);
        }

        [Fact]
        public void PropertyTextConvertsPerTypeAndFallsBackToTheDefault()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // In this culture the decimal separator is a comma, so 0.5 and 2.5 parse correctly
            // only if the reader does not follow the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var properties = new CachedPropertiesManager(
                    "ints=1, 2 ,3\nlongs=5000000000\nfloats=0.5,1.25\nfloat=2.5\nnames=a, b,,c\nempty=\nbad=1,x\nword=x");
                // Nothing has been read before Load, so the default comes back.
                Assert.Equal(0f, properties.GetProperty("float", 0f));
                properties.Load();

                Assert.Equal(new List<int> { 1, 2, 3 }, properties.GetProperty<List<int>>("ints", null));
                // Five billion is beyond the int range, so this list has to be parsed as longs.
                Assert.Equal(new List<long> { 5000000000L }, properties.GetProperty<List<long>>("longs", null));
                Assert.Equal(new List<float> { 0.5f, 1.25f }, properties.GetProperty<List<float>>("floats", null));
                Assert.Equal(2.5f, properties.GetProperty("float", 0f));
                // Spaces are trimmed and the empty entry between b and c is dropped.
                Assert.Equal(new List<string> { "a", "b", "c" }, properties.GetProperty<List<string>>("names", null));
                // An empty value gives an empty list rather than the null default.
                Assert.Empty(properties.GetProperty<List<int>>("empty", null));

                Assert.Equal(7, properties.GetProperty("missing", 7));
                // A value that does not convert falls back to the default. "x" is not an int,
                // "1,x" fails as a whole instead of giving a list with 1, and "2.5" is not a long.
                Assert.Equal(7, properties.GetProperty("word", 7));
                Assert.Null(properties.GetProperty<List<int>>("bad", null));
                Assert.Equal(-1L, properties.GetProperty("float", -1L));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BasePropertiesReadUnderTheBaseKeyPerBattlegroundAndLogMissingKeys()
        {
            EngineLoop.Reset();
            RootController.Create();

            // "cardPacks.feline.dragon=0,1": battlegrounds count from 1, and later ones reuse the
            // last entry; a card without a list, or battleground 0, gives the default.
            var feline = new FelineCardPackProperties();
            Assert.Equal(0, feline.GetCardAmountAt("dragon", 1));
            Assert.Equal(1, feline.GetCardAmountAt("dragon", 2));
            Assert.Equal(1, feline.GetCardAmountAt("dragon", 5));
            Assert.Equal(0, feline.GetCardAmountAt("knight", 1));
            Assert.Equal(0, feline.GetCardAmountAt("wolf", 0));

            TextWriter console = Console.Out;
            var log = new StringWriter();
            // Console output is captured to see which missing keys get logged, and the finally
            // block restores the console for later tests.
            Console.SetOut(log);
            try
            {
                var unknown = new CardProperties("nosuchcard");
                Assert.False(unknown.Exists);
                Assert.Equal(0, unknown.DrainAmount);
                // Creating the properties of an unknown card and reading its drain amount print
                // nothing.
                Assert.Equal(string.Empty, log.ToString());

                Assert.Equal(-1, unknown.MaxLevel);
                // The message names the full missing key, made of the card name and the property.
                Assert.Contains("nosuchcard.maxlevel", log.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }

            // The first checkpoint of the first territory has no first-victory reward.
            Assert.False(new CheckpointProperties(0, 0).HasFirstVictoryReward);
            Assert.Equal("cardPacks.titanium", CardPackProperties.BaseKeyFor(CardPackType.Titanium));
        }
    }
}
