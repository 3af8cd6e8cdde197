using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks;
using IXBERO.Core.Utilities;
using MELROREN.Controller;
using MELROREN.Properties;
using MELROREN.ExtensionMethods;

namespace MELROREN.GameSparks
{
    /// <summary>
    /// A class to store the rewards for winning a battle as defined in GameSparks: the range of
    /// coins awarded and the chances of receiving a card of every <see cref="CardProperties.CardRarity"/>.
    /// </summary>
    public class BattleRewardProperties
    {
        /// <summary>
        /// Construct a BattleRewardProperties object from JSON.
        /// </summary>
        /// <param name="data">The GSData constructed from a JSON string received from GameSparks.</param>
        /// <exception cref="ArgumentException">When <paramref name="data"/> is null.</exception>
        public BattleRewardProperties(GSData data)
        {
            // A null payload is rejected outright instead of producing an object with no chances,
            // because the reward methods read Chances without checking it.
            if (data == null)
            {
                throw new ArgumentException("Received null when constructing RewardProperties object", "data");
            }

            var min = data.GetInt(MinCoinsJsonKey);
            var max = data.GetInt(MaxCoinsJsonKey);
            var chances = data.GetGSData(ChancesJsonKey);

            // All three fields are required. A missing one throws, unlike League and Tournament,
            // which only log and fall back to defaults.
            if (!min.HasValue || !max.HasValue || chances == null)
            {
                throw new GameSparksControllerBase.InvalidJsonException(
                    data.JSON,
                    string.Format(
                        "Missing fields {1}, {2} and/or {3} while parsing {0}",
                        typeof (BattleRewardProperties), MinCoinsJsonKey,
                        MaxCoinsJsonKey, ChancesJsonKey
                    )
                );
            }

            MinimumCoinReward = min.Value;
            MaximumCoinReward = max.Value;

            // fill in chances
            Chances = new Dictionary<CardProperties.CardRarity, float>();
            // Only rarities in the enum are read. Any other key in the chances object is ignored.
            foreach (CardProperties.CardRarity rarity in Enum.GetValues(typeof(CardProperties.CardRarity)))
            {
                var key = rarity.ToString();
                if (chances.ContainsKey(key))
                {
                    var chance = chances.GetFloat(key);
                    // A bad or negative chance drops that rarity from Chances. It does not store
                    // zero, so the rarity can never be rolled.
                    if (!chance.HasValue || chance.Value < 0.0f)
                    {
                        UnityEngine.Debug.LogWarning(
                            string.Format("Chance on {0} card is not a number, or is negative: {1}",
                                          rarity, chances.GetString(key)));
                        continue;
                    }

                    Chances[rarity] = chance.Value;
                }
            }
            // This fallback means a parsed object always has at least one chance, so the empty
            // check in GetRandomCardRewards only matters if Chances is replaced later.
            if (Chances.Count == 0)
            {
                // Add fallback common chance in the event that we didn't parse anything. This shouldn't be possible without the
                // game designer making a mistake in the GameSparks Battle Rewards Table.
                Chances[CardProperties.CardRarity.Common] = 100f;
                UnityEngine.Debug.LogWarning("No valid percentages are defined for any rarity");
            }
        }

        /// <summary>
        /// Returns the lower bound of the range of coins awarded for winning a battle.
        /// </summary>
        public int MinimumCoinReward { get; set; }

        /// <summary>
        /// Returns the upper bound of the range of coins awarded for winning a battle.
        /// </summary>
        public int MaximumCoinReward { get; set; }

        /// <summary>
        /// Returns probabilities of receiving a card of every type, available for winning a battle.
        /// </summary>
        public Dictionary<CardProperties.CardRarity, float> Chances { get; set; }

        /// <summary>
        /// Returns up to given number of random cards using probabilities specified in the Chances dictionary.
        /// If less number of cards are available in the game, the returned number will be lesser than
        /// the <paramref name="count"/>.
        /// </summary>
        /// <returns>List of at most <paramref name="count"/> random cards.</returns>
        /// <param name="count">Number of random card to return.</param>
        public List<CardProperties> GetRandomCardRewards(int count)
        {
            // This returns an empty list, not null, so callers can iterate the result without
            // checking.
            if (Chances.Count == 0)
            {
                return new List<CardProperties>();
            }

            // Cards above the highest unlocked territory are excluded, so rewards only ever come
            // from unlocked content.
            var highestUnlocked = RootController.Instance.CampaignController.GetHighestUnlockedTerritory().Number;
            var cards = CardProperties.AllCardProperties;
            List<CardProperties.CardRarity> availableRarities = new List<CardProperties.CardRarity>();
            Dictionary<CardProperties.CardRarity, List<CardProperties>> availableCardTypesPerRarity = new Dictionary<CardProperties.CardRarity, List<CardProperties>>();
            foreach (var rarity in Chances.Keys)
            {
                var filteredCards = cards.Where(card =>
                    (card.Rarity == rarity && card.UnlockTerritory <= highestUnlocked));

                // A rarity with no unlocked cards is left out of availableRarities, so its chance
                // is not added to the cumulative total below.
                if (filteredCards.Count > 0)
                {
                    availableRarities.Add(rarity);
                    availableCardTypesPerRarity[rarity] = filteredCards;
                }
            }
            // Chances are relative weights, not percentages that must sum to 100. For example,
            // Common 60 and Rare 20 give thresholds 60 and 80, so a roll in 0..80 picks Rare when
            // it falls above 60.
            float winAmount = 0f;
            var kvpWinAmounts = new List<KeyValuePair<CardProperties.CardRarity,float>>();
            foreach(var rarity in availableRarities)
            {
                // Zero weights are skipped so that no rarity gets a threshold interval of zero
                // width.
                if(Chances[rarity] <= 0) continue;
                winAmount += Chances[rarity];
                kvpWinAmounts.Add(new KeyValuePair<CardProperties.CardRarity,float>(rarity,winAmount));
            }

            if(winAmount <= 0) {
                UnityEngine.Debug.LogErrorFormat("Sum of card rarity win probabilities is {0}. Raw probabilities are: {1}",winAmount,Chances.ToFormattedString());
                return new List<CardProperties>();
            }

            List<CardProperties> cardResults = new List<CardProperties>();
            // The roll is drawn once, so every card in one call shares the same starting rarity.
            // Only the downgrade loop below changes it.
            float choice = UnityEngine.Random.Range(0f,winAmount);
            // This takes the first cumulative threshold that is at least the roll, which relies on
            // kvpWinAmounts being built in ascending order.
            var foundRarity = kvpWinAmounts.Find((KeyValuePair<CardProperties.CardRarity,float> kvp) => kvp.Value >= choice);
            CardProperties.CardRarity selectedRarity = foundRarity.Key;
            for(int i = 0; i < count; i++) {
                var selectedCards = availableCardTypesPerRarity[selectedRarity];
                // Each picked card is removed from its rarity pool, so a single call never returns
                // the same card twice.
                var card = selectedCards.PickRandom();
                // Remove this from availableCardTypesPerRarity
                selectedCards.Remove(card);
                // Add to our resulting items
                cardResults.Add(card);
                // Downgrade our rarity if we have no cards left to choose from
                while(selectedCards.Count == 0 && selectedRarity != 0) {
                    // Remove our current rarity (even when the chance is 0)
                    availableRarities.Remove(selectedRarity);
                    // Downgrade our rarity
                    selectedRarity--;
                    // A lower rarity with no unlocked cards has no pool: it is passed as empty
                    if(!availableCardTypesPerRarity.TryGetValue(selectedRarity, out selectedCards)) selectedCards = new List<CardProperties>();
                }
                // No lower rarity has cards left, so fewer cards are returned
                if(selectedCards.Count == 0) break;
            }

            return cardResults;
        }

        /// <summary>
        /// Returns random number of coins awared for winning a battle using the range specified by
        /// <see cref="MinimumCoinReward"/> and <see cref="MaximumCoinReward"/>.
        /// </summary>
        /// <returns>Random number of coins between <see cref="MinimumCoinReward"/>
        /// and <see cref="MaximumCoinReward"/>, inclusive.</returns>
        public int GetRandomCoinsReward()
        {
            // The upper bound is raised by one because the integer overload of
            // UnityEngine.Random.Range excludes its maximum. For example, with min 10 and max 20
            // the result is 10 to 20 inclusive.
            return UnityEngine.Random.Range(MinimumCoinReward, MaximumCoinReward + 1);
        }

        /// <summary>
        /// These key names must match the field names in the GameSparks battle rewards data.
        /// </summary>
        private const string ChancesJsonKey = "Chances";
        private const string MinCoinsJsonKey = "MinimumCoinReward";
        private const string MaxCoinsJsonKey = "MaximumCoinReward";
    }
}
