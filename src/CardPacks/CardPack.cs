/*
 * Builds the contents of a card pack as a list of effects and grants them to the player. Each
 * constructor records the battleground numbers before it builds effects, because the coin and card
 * steps read HighestUnlockedBattlegroundNumber when they look up the pack's property tables.
 * Regular packs draw cards from a points budget. First, cards whose unlock territory fits are
 * collected; then DetermineCardsInPack picks rarities by weighted chance and spends points until
 * nothing affordable remains. Apply later folds every effect into one ResourceBatch and hands it
 * to the player, tagged with the pack's source.
 */
using MathCore;
using IXBERO.Core.Utilities;
using System;
using System.Collections.Generic;
using MELROREN.Controller;
using MELROREN.Model;
using static MELROREN.Model.Player;
using MELROREN.Properties;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN.CardPacks
{
    public class CardPack
    {
        /// <summary>
        /// Pack types offered in the shop; CardPackDiscountController discounts exactly this set.
        /// </summary>
        public static readonly ICollection<CardPackType> BuyablePacks = new List<CardPackType>
        {
            CardPackType.Gold,
            CardPackType.Platinum,
            CardPackType.Titanium
        };

        public static readonly ICollection<CardPackType> WinnablePacksRegular = new List<CardPackType>
        {
            CardPackType.Bronze,
            CardPackType.Silver,
            CardPackType.Gold
        };

        public static readonly ICollection<CardPackType> WinnablePacksBoss = new List<CardPackType>
        {
            CardPackType.Gold,
            CardPackType.Platinum
        };

        /// <summary>
        /// Combines the regular and boss lists; Gold appears in both.
        /// </summary>
        public static readonly ICollection<CardPackType> WinnablePacks = Collections.Union(
            WinnablePacksRegular,
            WinnablePacksBoss);

        public static readonly ICollection<CardPackType> TutorialPacks = new List<CardPackType>
        {
            CardPackType.Tutorial1,
            CardPackType.Tutorial2
        };

        /// <summary>
        /// Supplies costs, chances, caps and reward ranges. The tutorial and feline constructors
        /// store their subclass here, and the matching CreateEffects method casts it back.
        /// </summary>
        CardPackProperties _properties;

        public CardPack(CardPackType type, int battleground, bool includePreviousBattlegrounds,
            int highestUnlockedBattleground, CardFoundSource foundIn)
        {
            _properties = new CardPackProperties(type);
            AssociatedBattlegroundNumber = battleground;
            FoundIn = foundIn;
            // Must run before CreateEffects, since AddCoinsEffect and DetermineCardsInPack look up
            // their tables at HighestUnlockedBattlegroundNumber.
            SetHighestBattleground(highestUnlockedBattleground);
            CreateEffects(battleground, includePreviousBattlegrounds);
        }

        public CardPack(TutorialCardPackProperties properties)
        {
            _properties = properties;
            // -1 marks a pack that is not tied to one battleground.
            AssociatedBattlegroundNumber = -1;
            FoundIn = CardFoundSource.Campaign;
            // With no argument, the highest battleground comes from the campaign controller.
            SetHighestBattleground();
            CreateEffectsTutorial();
        }

        public CardPack(FelineCardPackProperties properties, int highestUnlockedBattleground = -1)
        {
            _properties = properties;
            AssociatedBattlegroundNumber = -1;
            FoundIn = CardFoundSource.Shop;
            // The default -1 falls through to the campaign lookup in SetHighestBattleground.
            SetHighestBattleground(highestUnlockedBattleground);
            CreateEffectsFeline();
        }

        public CardPack(IList<ICardPackEffect> effects, CardFoundSource foundIn)
        {
            // Custom packs keep the given effects as they are; no coins, diamonds or cards are
            // rolled.
            _properties = new CardPackProperties(CardPackType.Custom);
            AssociatedBattlegroundNumber = -1;
            FoundIn = foundIn;
            SetHighestBattleground();
            Effects = effects.ToList().ToArray();
        }

        public ICardPackEffect[] Effects { get; private set; }

        public CardPackProperties Properties
        {
            get { return _properties; }
        }

        public int AssociatedBattlegroundNumber { get; private set; }
        public int HighestUnlockedBattlegroundNumber { get; private set; }
        public CardFoundSource FoundIn { get; private set; }

        /// <summary>
        /// Picks the battleground a pack type draws from. Titanium reaches two territories beyond
        /// the highest unlocked one, clamped to 0..territory count: highest 4 with 5 territories
        /// gives 6, clamped to 5. Every other type uses the highest unlocked number itself.
        /// </summary>
        public static int DetermineFromBattleground(CardPackType type)
        {
            CampaignController campaignController = RootController.Instance.CampaignController;
            if (type == CardPackType.Titanium)
            {
                return Mathf.Clamp(campaignController.GetHighestUnlockedTerritory().Number + 2, 0,
                    campaignController.Territories.Count);
            }
            return campaignController.GetHighestUnlockedTerritory().Number;
        }

        /// <summary>
        /// Matches the text against enum names without regard to case, so "gold" and "GOLD" both
        /// give Gold. On null or no match it returns false and leaves type at Bronze, so callers
        /// must check the return value rather than the out value.
        /// </summary>
        public static bool TryParseType(string value, out CardPackType type)
        {
            type = CardPackType.Bronze;
            if (value == null)
            {
                return false;
            }
            value = value.ToLowerInvariant();
            foreach (CardPackType cardPackType in Enum.GetValues(typeof (CardPackType)))
            {
                if (cardPackType.ToString().ToLowerInvariant() == value)
                {
                    type = cardPackType;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects all effects into a single batch, so the player receives one AddResourceBatch
        /// call tagged with FoundIn; null entries in Effects are skipped.
        /// </summary>
        public void Apply()
        {
            ResourceBatch resourceBatch = new ResourceBatch();
            foreach (ICardPackEffect effect in Effects)
            {
                if (effect != null)
                {
                    effect.Apply(resourceBatch);
                }
            }
            RootController.Instance.Player.AddResourceBatch(resourceBatch, FoundIn);
        }

        /// <summary>
        /// Sets the highest battleground number that will be used in the content table lookup.
        /// Defaults to the highest unlocked battleground number in the current rootController campaign controller.
        /// </summary>
        /// <param name="number">Number.</param>
        void SetHighestBattleground(int number = -1)
        {
            // -1 is the sentinel for "not given"; any other value, including 0, is used as is.
            if (number == -1)
            {
                HighestUnlockedBattlegroundNumber =
                    RootController.Instance.CampaignController.GetHighestUnlockedTerritory().Number;
            }
            else
            {
                HighestUnlockedBattlegroundNumber = number;
            }
        }

        /// <summary>
        /// Adds coins and diamonds from the tutorial properties, then exactly one copy of each
        /// listed card; a name listed twice yields two separate effects.
        /// </summary>
        void CreateEffectsTutorial()
        {
            TutorialCardPackProperties tutorialProperties = _properties as TutorialCardPackProperties;
            var effects = new List<ICardPackEffect>();

            AddCoinsEffect(effects);
            AddDiamondsEffect(effects);

            foreach (string card in tutorialProperties.Content)
            {
                effects.Add(new CardEffect(card, 1));
            }

            Effects = effects.ToArray();
        }

        void CreateEffectsFeline()
        {
            FelineCardPackProperties felineProperties = _properties as FelineCardPackProperties;
            var effects = new List<ICardPackEffect>();

            AddCoinsEffect(effects);
            AddDiamondsEffect(effects);

            foreach (string card in felineProperties.Contents)
            {
                // The amount depends on the highest unlocked battleground; names whose amount is
                // zero or less at that level are left out.
                int amount = felineProperties.GetCardAmountAt(card, HighestUnlockedBattlegroundNumber);
                if (amount > 0)
                {
                    effects.Add(new CardEffect(card, amount));
                }
            }

            Effects = effects.ToArray();
        }

        void CreateEffects(int battleground, bool includePreviousBattlegrounds)
        {
            var effects = new List<ICardPackEffect>();

            AddCoinsEffect(effects);
            AddDiamondsEffect(effects);

            #region Setup Cards

            var cardProperties = new List<CardProperties>();
            for (int c = 0; c < CardProperties.AllCardsCount; c++)
            {
                var card = new CardProperties(CardProperties.AllCardNames[c]);
                // With includePreviousBattlegrounds, every card unlocked at or before the
                // battleground qualifies; otherwise only cards of that battleground plus those of
                // territory 1. For battleground 3 that means territories 1 to 3, versus only 1 and
                // 3.
                bool canAdd = includePreviousBattlegrounds
                    ? card.UnlockTerritory <= battleground
                    : (card.UnlockTerritory == battleground) || (card.UnlockTerritory == 1);
                if (canAdd)
                {
                    cardProperties.Add(card);
                }
            }

            Dictionary<string, int> cards = null;
            bool validResult = false;

            // Draws up to five times and stops at the first pack that spent its budget closely
            // enough; if none does, the fifth draw is kept. The loop always runs at least once, so
            // cards is never null below.
            for (int c = 0; ((c < 5) && !validResult); c++)
            {
                cards = DetermineCardsInPack(cardProperties, out validResult);
            }

            foreach (var cardpair in cards)
            {
                effects.Add(new CardEffect(cardpair.Key, cardpair.Value));
            }

            #endregion

            Effects = effects.ToArray();
        }

        void AddCoinsEffect(List<ICardPackEffect> effects)
        {
            int coinsMin = _properties.GetMinCoinsRewardAt(HighestUnlockedBattlegroundNumber);
            int coinsMax = _properties.GetMaxCoinsRewardAt(HighestUnlockedBattlegroundNumber);

            // The integer Random.Range excludes its upper bound, so the roll lies in
            // coinsMin..coinsMax-1, or equals coinsMin when the two are equal. A roll of zero or
            // less adds no coin effect.
            int coinsReward = UnityEngine.Random.Range(coinsMin, coinsMax);

            if (coinsReward > 0)
            {
                effects.Add(new CoinEffect(coinsReward));
            }
        }

        void AddDiamondsEffect(List<ICardPackEffect> effects)
        {
            // Uses the same exclusive-upper-bound roll as coins, but the diamond range does not
            // vary with the battleground.
            int rewardAmount = UnityEngine.Random.Range(_properties.MinDiamondsReward, _properties.MaxDiamondsReward);
            if (rewardAmount > 0)
            {
                effects.Add(new DiamondEffect(rewardAmount));
            }
        }

        /// <summary>
        /// Determines the cards in pack.
        /// </summary>
        /// <returns> A dictionary containing the names of cards mapped 
        /// to the amount of these cards contained in the pack generated.</returns>
        Dictionary<string, int> DetermineCardsInPack(List<CardProperties> cardproperties, out bool validResult)
        {
            var result = new Dictionary<string, int>();

            // The points budget and the cap on distinct cards both come from the table row for the
            // highest unlocked battleground.
            int pointsLeft = _properties.GetPointsAt(HighestUnlockedBattlegroundNumber);
            int maxUniqueCards = _properties.GetUniqueCardMaxAt(HighestUnlockedBattlegroundNumber);
            int startPoints = pointsLeft;

            // possibleCards holds all remaining candidates and decides when the loop ends. The
            // four rarity lists are subsets of it and decide which rarities can still be rolled.
            var possibleCards = new List<CardProperties>(cardproperties);

            var possibleCommons = new List<CardProperties>(cardproperties.Where(x => x.Rarity == CardProperties.CardRarity.Common));
            var possibleRares = new List<CardProperties>(cardproperties.Where(x => x.Rarity == CardProperties.CardRarity.Rare));
            var possibleEpics = new List<CardProperties>(cardproperties.Where(x => x.Rarity == CardProperties.CardRarity.Epic));
            var possibleLegendaries = new List<CardProperties>(cardproperties.Where(x => x.Rarity == CardProperties.CardRarity.Legendary));

            while (possibleCards.Count != 0)
            {
                // Drops any rarity whose cost exceeds the points left. pointsLeft only shrinks, so
                // a dropped rarity never returns, and the rarity that gets picked always costs no
                // more than what is left.
                if ((possibleLegendaries.Count != 0) && (_properties.LegendaryCost > pointsLeft))
                {
                    possibleLegendaries.Clear();
                    possibleCards.RemoveAll(x => x.Rarity == CardProperties.CardRarity.Legendary);
                }

                if ((possibleEpics.Count != 0) && (_properties.EpicCost > pointsLeft))
                {
                    possibleEpics.Clear();
                    possibleCards.RemoveAll(x => x.Rarity == CardProperties.CardRarity.Epic);
                }

                if ((possibleRares.Count != 0) && (_properties.RareCost > pointsLeft))
                {
                    possibleRares.Clear();
                    possibleCards.RemoveAll(x => x.Rarity == CardProperties.CardRarity.Rare);
                }

                if ((possibleCommons.Count != 0) && (_properties.CommonCost > pointsLeft))
                {
                    possibleCommons.Clear();
                    possibleCards.RemoveAll(x => x.Rarity == CardProperties.CardRarity.Common);
                }

                // Removes cards already held at the per-card maximum for their rarity; see
                // HasCardReachedMax.
                possibleCards.RemoveAll(x => HasCardReachedMax(result, x));
                possibleCommons.RemoveAll(x => HasCardReachedMax(result, x));
                possibleRares.RemoveAll(x => HasCardReachedMax(result, x));
                possibleEpics.RemoveAll(x => HasCardReachedMax(result, x));
                possibleLegendaries.RemoveAll(x => HasCardReachedMax(result, x));

                // Once the pack holds maxUniqueCards distinct names, only extra copies of those
                // names can be drawn. A cap of 0 empties the pool at once and yields an empty
                // pack.
                if (result.Count == maxUniqueCards)
                {
                    possibleCards.RemoveAll(x => !result.ContainsKey(x.BaseKey));
                    possibleCommons.RemoveAll(x => !result.ContainsKey(x.BaseKey));
                    possibleRares.RemoveAll(x => !result.ContainsKey(x.BaseKey));
                    possibleEpics.RemoveAll(x => !result.ContainsKey(x.BaseKey));
                    possibleLegendaries.RemoveAll(x => !result.ContainsKey(x.BaseKey));
                }

                if (possibleCards.Count == 0)
                {
                    break;
                }

                // Builds cumulative weights over the rarities still available; an exhausted rarity
                // adds 0, so it cannot be rolled. With chances 70/20/8/2 the bounds are 70, 90, 98
                // and 100, and a roll of 95 picks Epic. With no rares left, the bounds become 70,
                // 70, 78 and 80.
                int totalCommonChance = possibleCommons.Count > 0 ? _properties.CommonChance : 0;
                int totalRareChance = totalCommonChance + (possibleRares.Count > 0 ? _properties.RareChance : 0);
                int totalEpicChance = totalRareChance + (possibleEpics.Count > 0 ? _properties.EpicChance : 0);
                int totalLegendaryChance = totalEpicChance + (possibleLegendaries.Count > 0 ? _properties.LegendaryChance : 0);

                int rand = UnityEngine.Random.Range(0, totalLegendaryChance);

                List<CardProperties> list;
                if (rand < totalCommonChance)
                {
                    list = possibleCommons;
                    pointsLeft -= _properties.CommonCost;
                }
                else if (rand < totalRareChance)
                {
                    list = possibleRares;
                    pointsLeft -= _properties.RareCost;
                }
                else if (rand < totalEpicChance)
                {
                    list = possibleEpics;
                    pointsLeft -= _properties.EpicCost;
                }
                else if (rand < totalLegendaryChance)
                {
                    list = possibleLegendaries;
                    pointsLeft -= _properties.LegendaryCost;
                }
                else
                {
                    // Reached only when every remaining rarity has zero chance: Range(0, 0)
                    // returns 0, which is below none of the bounds.
                    Debug.LogErrorFormat(
                        "The random chance fell outside the range of possibilities. This should definitely not happen.");
                    break;
                }

                CardProperties cardProps = list.PickRandom();

                if (!result.ContainsKey(cardProps.BaseKey))
                {
                    result[cardProps.BaseKey] = 1;
                }
                else
                {
                    result[cardProps.BaseKey] += 1;
                }
            }

            // A pack counts as valid when at most a tenth of the budget is unspent. With 100
            // points, 8 left passes; 15 left fails, and CreateEffects draws again.
            validResult = pointsLeft <= startPoints*0.10f;

            return result;
        }

        /// <summary>
        /// Counts the copies the pack holds so far (0 if none) and compares that count with the
        /// maximum for the card's rarity. An unknown rarity is logged and never treated as full.
        /// </summary>
        bool HasCardReachedMax(Dictionary<string, int> collection, CardProperties properties)
        {
            int cardCount = collection.ContainsKey(properties.BaseKey) ? collection[properties.BaseKey] : 0;

            if (properties.Rarity == CardProperties.CardRarity.Common)
            {
                return cardCount >= _properties.CommonMaxAmount;
            }
            if (properties.Rarity == CardProperties.CardRarity.Rare)
            {
                return cardCount >= _properties.RareMaxAmount;
            }
            if (properties.Rarity == CardProperties.CardRarity.Epic)
            {
                return cardCount >= _properties.EpicMaxAmount;
            }
            if (properties.Rarity == CardProperties.CardRarity.Legendary)
            {
                return cardCount >= _properties.LegendaryMaxAmount;
            }

            Debug.LogErrorFormat("Encountered unknown rarity {0}.", properties.Rarity);
            return false;
        }
    }
}
