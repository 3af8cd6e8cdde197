/*
 * Represents a card the player owns, holding its name, level and accumulated progress, with combat
 * stats looked up from CardProperties at the current level and a string-keyed dictionary round
 * trip for saving. AddProgress grows progress and LevelUp spends it: LevelUp subtracts the cost of
 * the next level, keeps the surplus and raises progress and level events. Static helpers build
 * starting decks for the player and for AI opponents. For each slot they try a list of card
 * filters in priority order and pick at random among the cards that pass the first filter with any
 * match.
 */
using System.Collections.Generic;
using System.Linq;
using MELROREN.ExtensionMethods;
using MELROREN.Properties;
using MELROREN.Track;
using MELROREN.Audio;
using JetBrains.Annotations;
using IXBERO.Core.Utilities;
using StorageHelpers;
using MELROREN.Controller;
using UnityEngine;


namespace MELROREN.Model
{
    public class PlayerCard : IDictionaryStored, ICard
    {

        private const string NameKey = "Name";
        private const string LevelKey = "Level";
        private const string ProgressKey = "Progress";

        /// <summary>
        /// Leaves every member unset, including Properties and the storage dictionary, until
        /// Deserialize fills them.
        /// </summary>
        [UsedImplicitly]
        [System.Obsolete("May never be called by game code, only by Storage")]
        public PlayerCard()
        {
        }

        public PlayerCard(string name)
            : this(new CardProperties(name))
        {
            
        }

        /// <summary>
        /// Name is taken from the properties' BaseKey; a new card starts at level 1 with no
        /// progress.
        /// </summary>
        public PlayerCard(CardProperties properties)
        {
            _storage = new Dictionary<string, object>();
            Properties = properties;
            Name = properties.BaseKey;
            Level = 1;
            Progress = 0;
        }


        /// <summary>
        /// Holds the dictionary last passed to Deserialize, or a new one from the properties
        /// constructor. Serialize writes into it and returns it, so keys this class does not own
        /// survive a round trip.
        /// </summary>
        private Dictionary<string, object> _storage;


        public delegate void ProgressChangedEventHandler();
        public delegate void LevelChangedEventHandler(PlayerCard card, int from, int to);


        public event ProgressChangedEventHandler ProgressChangedEvent;
        public event LevelChangedEventHandler LevelChangedEvent;


        private void FireProgressChangedEvent()
        {
            if (ProgressChangedEvent != null)
            {
                ProgressChangedEvent();
            }
        }

        private void FireLevelChangedEvent(int from, int to)
        {
            if (LevelChangedEvent != null)
            {
                LevelChangedEvent(this, from, to);
            }
        }


        public string Name { get; private set; }

        public int Level { get; private set; }

        public long Progress { get; private set; }

        /// <summary>
        /// Returns -1 at max level; otherwise returns the full progress cost of the next level, not
        /// the amount still missing.
        /// </summary>
        public int RequiredProgressForNextLevel
        {
            get
            {
                if (ReachedMaxLevel)
                {
                    return -1;
                }

                return Properties.GetCardsNeededForLevel(Level + 1);
            }
        }

        public CardProperties Properties { get; private set; }

        public CardProperties.CardRarity Rarity { get { return Properties.Rarity; } }

        public int Attack { get { return Properties.GetAttackAtLevel(Level); } }

        public int Health { get { return Properties.GetHealthAtLevel(Level); } }

        public float AttackDurationInSeconds { get { return Properties.AttackDurationInSeconds; } }

        public float AttackCooldownDurationInSeconds { get { return Properties.AttackSpeedInSeconds; } }

        public float DeploymentDurationInSeconds { get { return Properties.GetDeployTimeAtLevel(Level); } }

        public int EnergyCost { get { return Properties.EnergyCost; } }

        public List<CardProperties.Trait> Traits { get { return Properties.GetTraitsAtLevel(Level); } }

        public IList<CardProperties.Direction> AttackDirections { get { return Properties.GetAttackDirectionsAtLevel(Level); } }

        public IList<CardProperties.Direction> HealDirections { get { return Properties.GetHealDirectionsAtLevel(Level); } }

        public string FrontImage { get; private set; }

        public string BackImage { get; set; }

        #region IDictionaryStored implementation

        public void Deserialize(Dictionary<string, object> storage)
        {
            _storage = storage;

            Name = DictionaryField.Get(storage, string.Empty, NameKey);

            if (string.IsNullOrEmpty(Name))
            {
                Debug.LogError("Deserializing card with no name!");
            }
            Level = DictionaryField.Get(storage, 1, LevelKey);
            Progress = DictionaryField.Get(storage, 0L, ProgressKey);

            // Properties are not stored; they are rebuilt from the loaded Name.
            Properties = new CardProperties(Name);
        }

        public Dictionary<string, object> Serialize()
        {
            DictionaryField.Set(_storage, NameKey, Name);
            DictionaryField.Set(_storage, LevelKey, Level);
            DictionaryField.Set(_storage, ProgressKey, Progress);

            return _storage;
        }

        #endregion IDictionaryStored implementation

        #region Generating decks

        public static List<CardProperties> GetRandomPlayerDeck()
        {
            var deck = new List<CardProperties>();

            // For each slot the filters are tried in this order, and the first one with any match
            // decides the pool: unused cards unlocked in territory 1, then unused common cards,
            // then any unused card, and last any card at all, which allows duplicates. The filters
            // read deck, so each one sees the cards already picked.
            var cardSelectors = new System.Func<CardProperties, bool>[]
            {
                delegate(CardProperties card)
                {
                    return card.UnlockTerritory == 1 && !deck.Contains(existingCard => existingCard.BaseKey == card.BaseKey);
                },

                delegate(CardProperties card)
                {
                    return card.Rarity == CardProperties.CardRarity.Common && !deck.Contains(existingCard => existingCard.BaseKey == card.BaseKey);
                },

                delegate(CardProperties card)
                {
                    return !deck.Contains(existingCard => existingCard.BaseKey == card.BaseKey);
                },

                delegate(CardProperties card)
                {
                    Debug.LogError("Starting deck shouldn't have to resort to picking any card");

                    return true;
                }
            };

            for (var i = 0; i < Constants.NumCardsPerDeck; ++i)
            {
                var foundCard = GetFirstMatchingRandomCard(cardSelectors);

                // This happens only when no card passes any filter; the last filter accepts every
                // card, so it means the card list is empty, and the deck comes out short.
                if (foundCard == null)
                {
                    Debug.LogError("Unable to assemble starting deck; no cards match the card selectors");
                    continue;
                }

                deck.Add(foundCard);
            }

            return deck;
        }

        public static List<PlayerCard> GetCardListFrom(List<string> cardNames, List<int> cardLevels)
        {
            var returnList = new List<PlayerCard>();

            // Names and levels are paired by index, so cardLevels needs at least as many entries
            // as cardNames.
            for (var i = 0; i < cardNames.Count; ++i)
            {
                var card = new PlayerCard(cardNames[i]);
                card.SetLevel(cardLevels[i]);
                returnList.Add(card);
            }

            return returnList;
        }

        public static List<PlayerCard> GetRandomAIDeck(int territoryIndex, int levelUpAmount)
        {
            var deck = new List<CardProperties>();

            var cardSelectorsForRarity = new System.Func<CardProperties, bool>[]
            {
                delegate(CardProperties card)
                {
                    // Fills the first slot with a card unlocked exactly at this territory;
                    // territoryIndex 0 matches cards whose UnlockTerritory is 1.
                    return card.UnlockTerritory == territoryIndex + 1;
                }
            };

            var cardForRarity = GetFirstMatchingRandomCard(cardSelectorsForRarity);

            if (cardForRarity != null)
            {
                deck.Add(cardForRarity);
            }

            var cardSelectors = new System.Func<CardProperties, bool>[]
            {
                delegate(CardProperties card)
                {
                    return card.UnlockTerritory <= territoryIndex + 1 &&
                        !deck.Contains(existingCard => existingCard.BaseKey == card.BaseKey);
                },

                delegate(CardProperties card)
                {
                    return !deck.Contains(existingCard => existingCard.BaseKey == card.BaseKey);
                },

                delegate(CardProperties card)
                {
                    return true;
                }
            };

            // Starts at deck.Count so that a slot already filled above counts toward
            // NumCardsPerDeck.
            for (var i = deck.Count; i < Constants.NumCardsPerDeck; ++i)
            {
                var foundCard = GetFirstMatchingRandomCard(cardSelectors);

                if (foundCard == null)
                {
                    Debug.LogError("Cannot find enough cards suitable for the enemy");
                    continue;
                }

                deck.Add(foundCard);
            }

            var returnList = deck.ConvertAll(props =>
            {
                return new PlayerCard(props);
            });

            // Adds levelUpAmount single-level raises in total, spread over the deck as
            // LevelupCards does.
            LevelupCards(returnList, levelUpAmount);

            return returnList;
        }

        public static PlayerCard CreateRandomCard()
        {
            return new PlayerCard(CardProperties.AllCardNames.PickRandom());
        }

        public static CardProperties GetFirstMatchingRandomCard(System.Func<CardProperties, bool>[] cardSelectors)
        {
            foreach (var currentSelector in cardSelectors)
            {
                var card = CreateRandomCard(currentSelector);

                if (card != null)
                {
                    return card;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when no card passes the filter; otherwise returns one random pick among all
        /// cards that pass.
        /// </summary>
        public static CardProperties CreateRandomCard(System.Func<CardProperties, bool> validationFunction)
        {
            var candidates = new List<CardProperties>();

            foreach (var d in CardProperties.AllCardProperties)
            {
                if (!validationFunction(d))
                {
                    continue;
                }

                candidates.Add(d);
            }

            if (candidates.Count == 0)
            {
                return null;
            }

            return candidates.PickRandom();
        }

        #endregion Generating decks

        public bool HasTrait(CardProperties.Trait trait)
        {
            return Properties.HasTraitAtLevel(trait, Level);
        }

        public bool CanLevelUp()
        {
            // The max-level check must come first, because at max level
            // RequiredProgressForNextLevel is -1, which any non-negative progress would exceed.
            if (ReachedMaxLevel || Progress < RequiredProgressForNextLevel)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Simulates repeated LevelUp calls on local copies without changing the card and returns
        /// the level reached. Example: level 1, progress 10, costs 2, 4 and 10 for levels 2 to 4.
        /// Spending 2 leaves 8 at level 2, spending 4 leaves 4 at level 3, and 4 &lt; 10 stops the
        /// loop, giving 3.
        /// </summary>
        public long CanLevelUpTo()
        {
            var progress = Progress;
            var cardLevel = Level;
            var cardMaxLevel = MaxLevel;
            int required = cardLevel < MaxLevel ? Properties.GetCardsNeededForLevel(cardLevel + 1) : 0;
            
            while (cardLevel < cardMaxLevel && progress >= required)
            {
                progress -= required;
                cardLevel++;
                required = cardLevel < MaxLevel ? Properties.GetCardsNeededForLevel(cardLevel + 1) : 0;
            }

            return cardLevel;
        }

        public bool ReachedMaxLevel { get { return Level >= MaxLevel; } }

        public void LevelUp()
        {
            if (ReachedMaxLevel)
            {
                Debug.LogWarningFormat("Trying to level up a {0} that is already at the maximum level. Current level: {1}, max level: {2}", Name,
                    Level, MaxLevel);
                return;
            }

            var required = RequiredProgressForNextLevel;
            if (Progress >= required)
            {
                // Surplus progress carries over: 7 progress against a cost of 5 leaves 2 at the
                // new level.
                Progress -= required;
                Level++;
                MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.CardLevelup, Name, Level);
                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardUpgraded, 0f);

                // The progress event fires before the level event, and both fire only after the
                // level has been raised.
                FireProgressChangedEvent();
                FireLevelChangedEvent(Level - 1, Level);
            }
            else
            {
                Debug.LogErrorFormat("Cannot level up {0}, not enough progress: {1} / {2}", Name, Progress, required);
            }
        }

        public void AddProgress(long deltaProgress)
        {
            // No cap or level check; progress can exceed the next cost until LevelUp spends it.
            Progress += deltaProgress;

            FireProgressChangedEvent();
        }

        public void ForceLevelUp()
        {
            if (ReachedMaxLevel)
            {
                Debug.LogWarningFormat("Trying to force level up a {0} that is already at the maximum level. Current level: {1}, max level: {2}",
                    Name, Level, MaxLevel);
                return;
            }

            // Unlike LevelUp, this leaves progress untouched and skips tracking and sound; only
            // the level event fires.
            ++Level;
            FireLevelChangedEvent(Level - 1, Level);
        }

        public void SetLevel(int level)
        {
            int oldLevel = Level;

            // There is no range check against MaxLevel, and the event fires even when the level is
            // unchanged.
            Level = level;

            FireLevelChangedEvent(oldLevel, Level);
        }

        public static void LevelupCards(List<PlayerCard> cards, int levelUpAmount)
        {
            var cardsLeveled = 0;
            while (cardsLeveled < levelUpAmount)
            {
                // The list is rebuilt on every pass so that cards at MaxLevel drop out; when none
                // remain, the loop ends with fewer raises than asked for.
                var cardsToLevelUp = cards.Where(card => card.Level < card.MaxLevel).ToList();
                if (cardsToLevelUp.Count == 0)
                {
                    break;
                }

                // Raises go round-robin in list order: with 3 cards and levelUpAmount 5, each card
                // gets +1 on the first pass and the first two get +1 more on the second. A
                // levelUpAmount of 0 or less raises nothing.
                foreach (var aiCard in cardsToLevelUp)
                {
                    aiCard.ForceLevelUp();
                    ++cardsLeveled;
                    if (cardsLeveled == levelUpAmount)
                    {
                        break;
                    }

                }
            }
        }

        /// <summary>
        /// Float division because the cooldown is a float: Attack 10 with a 2-second cooldown gives
        /// 5.
        /// </summary>
        public float DamagePerSecond { get { return Attack / AttackCooldownDurationInSeconds; } }

        public int MaxLevel { get { return Properties.MaxLevel; } }

        public int UpgradeCostCoins
        {
            get
            {
                if (ReachedMaxLevel)
                {
                    return -1;
                }

                // Returns -1 at max level, the same as RequiredProgressForNextLevel.
                return Properties.GetCoinsNeededForLevel(Level + 1);
            }
        }

        public override string ToString ()
        {
            return string.Format("{0}:{1}", Name, Level);
        }
    }
}
