/*
 * Holds one player's saved progress: level, experience, currencies, trophies, battle counts, the
 * found and not-found card collections, three battle decks and the names of newly added cards. The
 * constructor rebuilds all of it from a storage dictionary through Deserialize, and Serialize
 * writes the same keys back. Mutating methods change state first and then raise the matching
 * changed event, and each of those events is followed by StatsChangedEvent. The player subscribes
 * to each found card's progress and level events and to the properties manager, and Delete removes
 * those subscriptions.
 */
using System.Collections.Generic;
using System;
using MELROREN.Controller;
using MELROREN.Battle;
using MELROREN.Properties;
using StorageHelpers;
using IXBERO.Core.Utilities;
using MELROREN.Track;
using MELROREN.ExtensionMethods;
using UnityEngine;

namespace MELROREN.Model
{
    public class Player : IController
    {
        #region Events

        /// <summary>
        /// Raised after any stats change and also after each of the more specific events below, so
        /// a listener on this one alone hears about every change.
        /// </summary>
        public delegate void StatsChangedEventHandler();
        public event StatsChangedEventHandler StatsChangedEvent;

        public delegate void CurrenciesChangedEventHandler();
        public event CurrenciesChangedEventHandler CurrenciesChangedEvent;

        /// <summary>
        /// Carries the level before and after the change; AddLevel raises it once for each single
        /// step.
        /// </summary>
        public delegate void LevelChangedEventHandler(int oldLevel, int newLevel);
        public event LevelChangedEventHandler LevelChangedEvent;

        public delegate void CardsChangedEventHandler();
        public event CardsChangedEventHandler CardsChangedEvent;

        public delegate void DeckChangedEventHandler();
        public event DeckChangedEventHandler DeckChangedEvent;

        public delegate void DeckSelectedEventHandler();
        public event DeckSelectedEventHandler DeckSelectedEvent;

        /// <summary>
        /// Each Fire method checks for null because an event with no subscribers is null and
        /// invoking it would throw.
        /// </summary>
        void FireStatsChangedEvent()
        {
            if (StatsChangedEvent != null)
                StatsChangedEvent();
        }

        void FireCurrenciesChangedEvent()
        {
            if (CurrenciesChangedEvent != null)
                CurrenciesChangedEvent();
            FireStatsChangedEvent();
        }

        void FireLevelChangedEvent(int oldLevel, int newLevel)
        {
            if (LevelChangedEvent != null)
                LevelChangedEvent(oldLevel, newLevel);
            FireStatsChangedEvent();
        }

        void FireCardsChangedEvent()
        {
            if (CardsChangedEvent != null)
                CardsChangedEvent();
            FireStatsChangedEvent();
        }

        void FireDeckChangedEvent()
        {
            if (DeckChangedEvent != null)
                DeckChangedEvent();
            FireStatsChangedEvent();
        }

        void FireDeckSelectedEvent()
        {
            if (DeckSelectedEvent != null)
                DeckSelectedEvent();
            FireStatsChangedEvent();
        }

        #endregion

        #region Constants

        /// <summary>
        /// Keys under which each value is stored; Serialize and Deserialize both use them, so
        /// renaming one makes saved data under the old key unreadable, and the value falls back to
        /// its default on load.
        /// </summary>
        const string LevelKey = "Level";
        const string ExperienceKey = "Progress";
        const string CoinsKey = "Coins";
        const string DiamondsKey = "Diamonds";
        const string TrophiesKey = "Trophies";
        const string BattlesWonKey = "BattlesWon";
        const string BattlesLostKey = "BattlesLost";
        const string PvpBattlesWonKey = "PvpBattlesWon";
        const string PvpBattlesLostKey = "PvpBattlesLost";
        const string FoundCollectionKey = "FoundCollection";
        const string BattleDeckAKey = "BattleDeckA";
        const string BattleDeckBKey = "BattleDeckB";
        const string BattleDeckCKey = "BattleDeckC";
        const string ActiveDeckIndexKey = "ActiveDeckIndex";
        const string ActiveDeckPowerKey = "ActiveDeckPower";
        const string NewlyAddedCardNamesKey = "NewlyAddedCardNames";

        #endregion

        #region Fields

        /// <summary>
        /// Index of the active deck, 0 to 2 for decks A to C; SelectDeck and Deserialize set it,
        /// and ActiveBattleDeck reads it.
        /// </summary>
        int _activeDeckIndex = 0;

        #endregion

        #region Properties

        public int Level { get; private set; }
        /// <summary>
        /// Computed from the current PlayerProperties on each read, so it follows property reloads
        /// and level changes without being stored.
        /// </summary>
        public float MaxHealth { get { return PlayerProperties.GetPlayerHealthAtLevel(Level); } }
        public long Experience { get; private set; }
        public long Coins { get; private set; }
        public long Diamonds { get; private set; }
        public long Trophies { get; private set; }
        public long BattlesWon { get; private set; }
        public long BattlesLost { get; private set; }
        public long PvpBattlesWon { get; private set; }
        public long PvpBattlesLost { get; private set; }

        public PlayerProperties PlayerProperties { get; private set; }

        public List<PlayerCard> FoundCardCollection { get; private set; }
        public List<PlayerCard> NotFoundCardCollection { get; private set; }

        /// <summary>
        /// Copies the found collection and removes each active-deck card from the copy; List.Remove
        /// drops only the first match, and the original collection is not changed.
        /// </summary>
        public List<PlayerCard> FoundUnchosenCardCollectionInActiveDeck {
            get
            {
                var collection = new List<PlayerCard>(FoundCardCollection);
                foreach (var cardInDeck in ActiveBattleDeck) {
                    collection.Remove(cardInDeck);
                }
                return collection;
            }
        }
        

        public BattleDeck ActiveBattleDeck {
            get
            {
                // An index outside 0 to 2 yields null here, and callers that use the deck directly
                // would then hit a null reference.
                switch (ActiveDeckIndex) {
                    case 0: return BattleDeckA;
                    case 1: return BattleDeckB;
                    case 2: return BattleDeckC;
                    default: return null;
                }
            }
        }
        public BattleDeck BattleDeckA { get; private set; }
        public BattleDeck BattleDeckB { get; private set; }
        public BattleDeck BattleDeckC { get; private set; }
        public int ActiveDeckIndex { get { return _activeDeckIndex; } }

        public int ActiveDeckPower { get; private set; }

        /// <summary>
        /// Filters the found collection by name against NewlyAddedCardNames, so a name whose card
        /// is not found contributes nothing.
        /// </summary>
        public IList<PlayerCard> NewlyAddedCards {
            get
            {
                return FoundCardCollection.Where(x => NewlyAddedCardNames.Contains(x.Name));
            }
        }

        /// <summary>
        /// Names stay here until SetNewlyAddedCardsSeen clears them, and they are serialized with
        /// the player.
        /// </summary>
        List<string> NewlyAddedCardNames { get; set; }

        #endregion

        #region Helpers

        /// <summary>
        /// Looks the card up by name among the not-found cards only; a name that is unknown or
        /// already found logs an error and returns null without changing anything.
        /// </summary>
        PlayerCard DiscoverCard(string cardName, CardFoundSource source, long additionalProgress = 0)
        {
            var card = FindByName(NotFoundCardCollection, cardName);
            if(card == null) {
                Debug.LogErrorFormat("Card not found : {0}", cardName);
                return null;
            }
            return DiscoverCard(card, source, additionalProgress);
        }

        /// <summary>
        /// Moves the card from not-found to found, then sets its base progress before any bonus is
        /// added, so the caller's additionalProgress comes on top of that base.
        /// </summary>
        PlayerCard DiscoverCard(PlayerCard card, CardFoundSource source, long additionalProgress)
        {
            NotFoundCardCollection.Remove(card);
            FoundCardCollection.Add(card);
            // Adding 1 minus the current progress brings the card to exactly 1 whatever it held
            // before, for example 0 plus 1 gives 1.
            card.AddProgress(1 - card.Progress);

            // Add to the player's battle deck if it's no full
            // the order MUST be deck A, B, C
            foreach (var deck in new[] {BattleDeckA, BattleDeckB, BattleDeckC })
            {
                // The loop does not stop at the first match: the card goes into each deck that
                // still has room, and DeckChangedEvent is raised only when that deck is the active
                // one.
                if(deck.Count < Constants.NumCardsPerDeck)
                {
                    deck.Add(card);
                    if(deck == ActiveBattleDeck)
                        FireDeckChangedEvent();
                }
            }

            // Example: AddCard with progress 5 passes 4 here, so the card ends at 1 plus 4, which
            // is 5.
            if(additionalProgress > 0)
            {
                card.AddProgress(additionalProgress);
            }

            // Subscribing here keeps every found card wired to the player's events, matching what
            // Deserialize does for cards loaded from storage.
            StartListeningToCard(card);

            // The unlock feed notice is sent only when logged in and only for Epic or Legendary
            // cards.
            if(RootController.Instance.GameSparksControllerForever.Authenticator.IsLoggedIn)
            {
                if(card.Rarity == CardProperties.CardRarity.Epic ||
                   card.Rarity == CardProperties.CardRarity.Legendary)
                {
                    RootController.Instance.GameSparksControllerForever.FeedController.NotifyCardUnlocked(card.Properties.BaseKey, source);
                }
            }

            return card;
        }

        /// <summary>
        /// StopListeningToCard must be called the same number of times, otherwise handlers pile up
        /// and events fire more than once per change.
        /// </summary>
        void StartListeningToCard(PlayerCard card)
        {
            card.ProgressChangedEvent += FireCardsChangedEvent;
            card.LevelChangedEvent += OnCardLevelChanged;
        }

        void StopListeningToCard(PlayerCard card)
        {
            card.ProgressChangedEvent -= FireCardsChangedEvent;
            card.LevelChangedEvent -= OnCardLevelChanged;
        }

        /// <summary>
        /// Rebuilds PlayerProperties when the player property set changes, so MaxLevel, XP
        /// thresholds and health read the new values from then on.
        /// </summary>
        void OnPropertyChanged(string property, PropertyChange change)
        {
            if (property == PlayerProperties.BaseKey && change == PropertyChange.ValueChanged)
            {
                PlayerProperties = new PlayerProperties();
            }
        }

        /// <summary>
        /// Any level change raises CardsChangedEvent, but the upgrade feed notice goes out only for
        /// an increase while logged in.
        /// </summary>
        void OnCardLevelChanged(PlayerCard card, int from, int to)
        {
            FireCardsChangedEvent();

            if(to > from && RootController.Instance.GameSparksControllerForever.Authenticator.IsLoggedIn)
            {
                RootController.Instance.GameSparksControllerForever.FeedController.NotifyCardUpgraded(card.Properties.BaseKey, card.Level);
            }

        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// PlayerProperties is created before Deserialize because the default coin and diamond
        /// amounts come from it.
        /// </summary>
        public Player(Dictionary<string, object> storage)
        {
            PlayerProperties = new PlayerProperties();
            Deserialize(storage);
            // This subscription lasts until Delete removes it.
            RootController.Instance.PropertiesManager.PropertyChangedEvent += OnPropertyChanged;
        }
        
        /// <summary>
        /// Returns -1 at MaxLevel, since no next level exists; AddXP returns early at MaxLevel
        /// before comparing against it.
        /// </summary>
        public long XPForNextLevel
        {
            get
            {
                var currentLevel = Level;
                if (currentLevel < PlayerProperties.MaxLevel)
                {
                    return PlayerProperties.GetXPNeededForLevel(currentLevel + 1);
                }
                return -1;
            }
        }
        /// <summary>
        /// Level 1 has no previous level, so -1 is returned; at level 4 it gives the requirement of
        /// level 3.
        /// </summary>
        public long XPForPreviousLevel
        {
            get
            {
                var currentLevel = Level;
                if (currentLevel > 1)
                {
                    return PlayerProperties.GetXPNeededForLevel(currentLevel - 1);
                }
                return -1;
            }
        }
        public long XPForCurrentLevel {
            get
            {
                return PlayerProperties.GetXPNeededForLevel(Level);
            }
        }

        /// <summary>
        /// Undoes the card and properties-manager subscriptions made in Deserialize and the
        /// constructor, so a discarded player stops reacting to those events and they no longer
        /// refer to it.
        /// </summary>
        public void Delete()
        {
            foreach (var card in FoundCardCollection)
            {
                StopListeningToCard(card);
            }
            RootController.Instance.PropertiesManager.PropertyChangedEvent -= OnPropertyChanged;
        }

        #endregion

        #region Deck related

        /// <summary>
        /// Only the upper bound is checked here; an index at or above DeckCount is logged and
        /// ignored.
        /// </summary>
        public void SelectDeck(int index)
        {
            if (index >= Constants.DeckCount)
            {
                Debug.LogFormat("[Player] Not able to select a deck with index equal or larger than Constants.DeckCount ({0}).", Constants.DeckCount);
                return;
            }

            // Recorded before the index changes so DeckSelectedEvent fires only on a real switch,
            // while the deck refill below still runs on every call.
            var deckIndexWillChange = !(_activeDeckIndex == index);

            _activeDeckIndex = index;
            // A B or C deck that is not exactly full is replaced by a copy of deck A's cards; deck
            // A itself is never refilled here.
            if (ActiveBattleDeck.Count != Constants.NumCardsPerDeck && _activeDeckIndex != 0)
            {
                ActiveBattleDeck.Clear();
                foreach (var card in BattleDeckA)
                {
                    ActiveBattleDeck.Add(card);
                }
            }

            if(deckIndexWillChange)
                FireDeckSelectedEvent();
        }

        /// <summary>
        /// The removed card is replaced by appending the new one, so the new card sits at the end
        /// of the deck and not at the old card's position.
        /// </summary>
        public void PutCardInBattleDeck(PlayerCard newBattleDeckCard, PlayerCard battleDeckCardToSwitchOut)
        {
            ActiveBattleDeck.Remove(battleDeckCardToSwitchOut);
            ActiveBattleDeck.Add(newBattleDeckCard);
            FireDeckChangedEvent();
        }

        /// <summary>
        /// Stores the value only; no event is raised, and Serialize saves it under
        /// ActiveDeckPowerKey.
        /// </summary>
        public void UpdateDeckPower(int deckPower)
        {
            ActiveDeckPower = deckPower;
        }

        #endregion

        #region Player stats

        /// <summary>
        /// Experience is compared as a running total against the requirement for Level + 1 and is
        /// not reduced on level up; AddLevel runs at most once per call, so a gain that passes two
        /// thresholds raises Level by one.
        /// </summary>
        public void AddXP(int experience)
        {
            var currentLevel = Level;
            if (currentLevel == PlayerProperties.MaxLevel)
                return;

            Experience += experience;

            if (Experience >= XPForNextLevel)
            {
                AddLevel();
            }
            else
            {
                FireStatsChangedEvent();
            }
        }

        #endregion

        #region Player currency

        /// <summary>
        /// Any amount is added as given; FireCurrenciesChangedEvent then also raises
        /// StatsChangedEvent.
        /// </summary>
        public void AddCoins(int coins)
        {
            Coins += coins;
            FireCurrenciesChangedEvent();
        }

        public void AddDiamonds(int diamonds)
        {
            Diamonds += diamonds;
            FireCurrenciesChangedEvent();
        }

        /// <summary>
        /// When the balance is too small this logs and returns, leaving coins, game stats and
        /// events untouched; otherwise the amount is also added to the global CoinsSpent total.
        /// </summary>
        public void SpendCoins(int coins)
        {
            if (Coins < coins)
            {
                Debug.LogErrorFormat("Cannot spend {0} coins, only have {1}", coins, Coins);
                return;
            }

            Coins -= coins;
            RootController.Instance.GameStats.CoinsSpent += coins;
            FireCurrenciesChangedEvent();
        }

        /// <summary>
        /// Same rule as SpendCoins: with 5 diamonds a request for 8 is refused and nothing changes.
        /// </summary>
        public void SpendDiamonds(int diamonds)
        {
            if (Diamonds < diamonds)
            {
                Debug.LogErrorFormat("Cannot spend {0} diamonds, only have {1}", diamonds, Diamonds);
                return;
            }

            Diamonds -= diamonds;
            RootController.Instance.GameStats.DiamondsSpent += diamonds;
            FireCurrenciesChangedEvent();
        }

        #endregion

        #region Card collection

        /// <summary>
        /// A card that is already found only gains progress, and its own ProgressChangedEvent
        /// reaches listeners through the subscription; a new card is discovered and added to the
        /// newly added names.
        /// </summary>
        public void AddCard(string cardName, CardFoundSource source, long progress = 1)
        {
            var existingInFound = FindByName(FoundCardCollection, cardName);
            if (existingInFound != null)
            {
                // Found in found collection, incease progress and bail
                existingInFound.AddProgress(progress);
                return;
            }

            // Found in not found collection, discover it, increase progress and move it to the card collection
            var deckWillChange = ActiveBattleDeck.Count < Constants.NumCardsPerDeck;
            // Passing progress - 1 accounts for the 1 that DiscoverCard assigns on discovery.
            var newCard = DiscoverCard(cardName, source, progress - 1);
            // The check keeps each name in the list at most once, even when the card is added
            // again before being marked seen.
            if(!NewlyAddedCardNames.Contains(cardName))
                NewlyAddedCardNames.Add(cardName);
            FireCardsChangedEvent();
            if(deckWillChange)
                FireDeckChangedEvent();
        }

        /// <summary>
        /// Only found cards are affected; an unknown or not-found name returns without change.
        /// </summary>
        public void RemoveCard(string cardName, int progress)
        {
            var card = FindByName(FoundCardCollection, cardName);

            if (card == null)
                return;

            // Clamping to Progress - 1 keeps at least 1 progress: with Progress 5, a request of 10
            // becomes 4 and leaves 1, and a negative request becomes 0.
            progress = Mathf.Clamp(progress, 0, (int)card.Progress - 1);
            card.AddProgress(-progress);

        }

        /// <summary>
        /// Checks found cards first, then not-found ones, so any catalogue name yields a card and
        /// only unknown names yield null.
        /// </summary>
        public PlayerCard GetCardByName(string cardName)
        {
            var card = FindByName(FoundCardCollection, cardName);
            if (card != null)
                return card;
            else
                return FindByName(NotFoundCardCollection, cardName);
        }

        /// <summary>
        /// Returns the first card with an exact name match, or null when none has it.
        /// </summary>
        PlayerCard FindByName(IList<PlayerCard> list, string cardName)
        {
            return list.Find(candidate => candidate.Name == cardName);
        }

        /// <summary>
        /// Does nothing at MaxLevel; otherwise it raises Level by exactly one, raises
        /// LevelChangedEvent with the old and new values, and tracks the level-up.
        /// </summary>
        public void AddLevel()
        {
            var currentLevel = Level;

            if(currentLevel >= PlayerProperties.MaxLevel)
                return;

            Level++;
            FireLevelChangedEvent(currentLevel, Level);

            Tracking.Instance.TrackEvent(EventIDs.Levelup, Level);
        }

        #endregion

        /// <summary>
        /// Rewards are added to Coins directly and not through AddCoins, so listeners get one
        /// currencies event after both amounts have been added.
        /// </summary>
        public void OnBattleEnded(BattleResult result)
        {
            var checkpoint = result.Checkpoint;

            if (result.PlayerWon)
            {
                BattlesWon++;
                Coins += checkpoint.Properties.CoinRewardAmount;
                Coins += result.GoodyCoins;
                Tracking.Instance.TrackEvent(EventIDs.ArenaVictory, checkpoint.GlobalCheckpointIndex);
            }
            else
            {
                BattlesLost++;
                Tracking.Instance.TrackEvent(EventIDs.ArenaDefeat, checkpoint.GlobalCheckpointIndex);
            }
            
            FireCurrenciesChangedEvent();
        }

        public void OnPvpBattleEnded(bool playerWon)
        {
            PvpProperties props = new PvpProperties();
            if (playerWon)
            {
                PvpBattlesWon++;
                Trophies += props.VictoryTrophyCount;
                Tracking.Instance.TrackEvent(EventIDs.PvpVictory);
            }
            else
            {
                PvpBattlesLost++;

                // Math.Min stops Trophies going below zero: with 10 trophies and a penalty of 30,
                // only 10 are taken.
                Trophies -= Math.Min(Trophies, props.DefeatTrophyCount);
                Tracking.Instance.TrackEvent(EventIDs.PvpDefeat);
            }
            FireCurrenciesChangedEvent();
        }

        /// <summary>
        /// Clears only the list of names; the cards themselves stay in the found collection.
        /// </summary>
        public void SetNewlyAddedCardsSeen()
        {
            if (NewlyAddedCardNames.Count > 0)
                NewlyAddedCardNames.Clear();
        }

        /// <summary>
        /// The coin balance is read once, and each found card is kept only if it can level up and
        /// its upgrade cost is within that balance.
        /// </summary>
        public IList<PlayerCard> GetUpgradableCards()
        {
            var ownedCoins = Coins;
            return FoundCardCollection.Where(x => x.CanLevelUp() && x.UpgradeCostCoins <= ownedCoins);
        }

        /// <summary>
        /// Gathers diamonds, coins and card progress so AddResourceBatch can apply them together
        /// and raise each event at most once.
        /// </summary>
        public class ResourceBatch
        {
            public ResourceBatch()
            {
            }

            public int Diamonds { get; set; }

            public int Coins { get; set; }

            public Dictionary<string, long> CardProgress { get; set; }

            /// <summary>
            /// The dictionary is created on first use; repeated names add up, so adding a card with
            /// 2 and then 3 stores 5.
            /// </summary>
            public void AddCard(string card, long progress)
            {
                if (CardProgress == null)
                    CardProgress = new Dictionary<string, long>();

                if (CardProgress.ContainsKey(card))
                    CardProgress[card] += progress;
                else
                    CardProgress[card] = progress;
            }
        }

        /// <summary>
        /// Currencies are added directly and card progress applied before any event fires, so
        /// listeners see the whole batch at once.
        /// </summary>
        public void AddResourceBatch(ResourceBatch batch, CardFoundSource source)
        {
            Diamonds += batch.Diamonds;
            Coins += batch.Coins;
            
            if (batch.CardProgress != null)
            {
                foreach(var item in batch.CardProgress)
                {
                    var cardName = item.Key;
                    var cardProgress = item.Value;

                    var existingCard = FindByName(FoundCardCollection, cardName);
                    if(existingCard != null)
                    {
                        // Unsubscribing around AddProgress keeps the card's own progress and level
                        // events away from the player, so no per-card CardsChangedEvent or upgrade
                        // feed notice is produced; the single event at the end covers the batch.
                        StopListeningToCard(existingCard);
                        existingCard.AddProgress(cardProgress);
                        StartListeningToCard(existingCard);
                    }
                    else
                    {
                        // A card that is not found yet is discovered with progress - 1 on top of
                        // its base of 1, as in AddCard, and DiscoverCard subscribes to it.
                        existingCard = DiscoverCard(cardName, source, cardProgress - 1);
                        if(!NewlyAddedCardNames.Contains(cardName))
                            NewlyAddedCardNames.Add(cardName);
                    }
                }
            }

            // Events are raised only for parts the batch contains: positive currency amounts, or a
            // non-empty card dictionary.
            if (batch.Coins > 0 || batch.Diamonds > 0)
                FireCurrenciesChangedEvent();
            if (batch.CardProgress != null && batch.CardProgress.Count > 0)
                FireCardsChangedEvent();
        }

        #region Storable

        /// <summary>
        /// Order matters: found cards load before the decks because deck names are resolved against
        /// them, the not-found list is derived from the found one, and SelectDeck needs all three
        /// decks.
        /// </summary>
        void Deserialize(Dictionary<string, object> storage)
        {
            // When a collection is already loaded its cards are unsubscribed first, so reloading
            // does not attach handlers twice.
            if(FoundCardCollection != null)
            {
                foreach(var card in FoundCardCollection)
                {
                    StopListeningToCard(card);
                }
            }

            Level = DictionaryField.Get(storage, 1, LevelKey);
            Experience = DictionaryField.Get(storage, 0L, ExperienceKey);
            Coins = DictionaryField.Get(storage, PlayerProperties.StartCoins, CoinsKey);
            Diamonds = DictionaryField.Get(storage, PlayerProperties.StartDiamonds, DiamondsKey);
            Trophies = DictionaryField.Get(storage, 0L, TrophiesKey);
            BattlesWon = DictionaryField.Get(storage, 0L, BattlesWonKey);
            BattlesLost = DictionaryField.Get(storage, 0L, BattlesLostKey);
            PvpBattlesWon = DictionaryField.Get(storage, 0L, PvpBattlesWonKey);
            PvpBattlesLost = DictionaryField.Get(storage, 0L, PvpBattlesLostKey);
            FoundCardCollection = SubListDictionary<PlayerCard>.FromStorage(storage, FoundCollectionKey);
            BattleDeckA = new BattleDeck(CardNamesToDeck(SubList<string>.DeserializeOrCreateList(storage, BattleDeckAKey)));
            BattleDeckB = new BattleDeck(CardNamesToDeck(SubList<string>.DeserializeOrCreateList(storage, BattleDeckBKey)));
            BattleDeckC = new BattleDeck(CardNamesToDeck(SubList<string>.DeserializeOrCreateList(storage, BattleDeckCKey)));
            // A saved index is restored without a range check here; SelectDeck below logs and
            // ignores values at or above DeckCount.
            _activeDeckIndex = DictionaryField.Get(storage, 0, ActiveDeckIndexKey);
            ActiveDeckPower = DictionaryField.Get(storage, 0, ActiveDeckPowerKey);
            
            NewlyAddedCardNames = SubList<string>.FromStorage(DictionaryField.Get(storage, new List<object>(), NewlyAddedCardNamesKey));

            PopulateNotFoundCardCollection();

            // Goes through SelectDeck so an incomplete active deck other than A is refilled from
            // deck A; the index equals the stored value, so no DeckSelectedEvent fires.
            SelectDeck(_activeDeckIndex);

            foreach (var card in FoundCardCollection)
            {
                StartListeningToCard(card);
            }
        }

        List<string> DeckToCardNames(List<PlayerCard> deck)
        {
            return deck.ConvertAll(card => card.Name);
        }

        List<PlayerCard> CardNamesToDeck(List<string> cardNames)
        {
            // A saved name with no matching found card becomes a null entry; EnsureDeckSize
            // removes such entries.
            return cardNames.ConvertAll(input => FoundCardCollection.Find(card => card.Name == input));
        }

        /// <summary>
        /// Walks the sorted catalogue and the sorted found list side by side, adding a fresh card
        /// for each catalogue name that is not found, which costs one pass instead of a search for
        /// every name.
        /// </summary>
        void PopulateNotFoundCardCollection()
        {
            var notFoundCardCollection = new List<PlayerCard>();
            var foundCardCollection = FoundCardCollection;
            var allCardNames = CardProperties.AllCardNames;

            // Sorting changes the order of FoundCardCollection itself, so after loading the found
            // cards are held in name order.
            foundCardCollection.Sort((x, y) => x.Name.CompareTo(y.Name));
            allCardNames.Sort();

            int nameIndex = 0;
            int foundIndex = 0;
            for (; nameIndex < allCardNames.Count; nameIndex++)
            {
                // Found names absent from the catalogue are passed over so the walk goes on.
                while (foundIndex < foundCardCollection.Count && foundCardCollection[foundIndex].Name.CompareTo(allCardNames[nameIndex]) < 0)
                {
                    foundIndex++;
                }
                // Example: catalogue A, B, C, D and found B, D; A is added, B matches, C is added,
                // D matches, giving not-found A and C.
                if (foundIndex < foundCardCollection.Count && allCardNames[nameIndex] == foundCardCollection[foundIndex].Name)
                {
                    foundIndex++;
                }
                else
                {
                    notFoundCardCollection.Add(new PlayerCard(allCardNames[nameIndex]));
                }
            }

            NotFoundCardCollection = notFoundCardCollection;
        }

        /// <summary>
        /// Brings each of the three decks to exactly NumCardsPerDeck cards, in the order A, B, C.
        /// </summary>
        public void EnsureDeckSizes()
        {
            EnsureDeckSize(BattleDeckA);
            EnsureDeckSize(BattleDeckB);
            EnsureDeckSize(BattleDeckC);
        }

        void EnsureDeckSize(BattleDeck deck)
        {
            // Nulls from unresolved saved names are removed first so they are not counted.
            deck.RemoveAll(card => card == null);

            if (deck.Count == Constants.NumCardsPerDeck)
                return;
            
            // Extra cards are cut from the end of the deck, keeping its first NumCardsPerDeck
            // cards.
            if (deck.Count > Constants.NumCardsPerDeck)
            {
                Debug.LogErrorFormat("The player's battle deck has too many cards ({0}/{1}). I'll remove the excess. Deck:\n{2}",
                    deck.Count, Constants.NumCardsPerDeck, string.Join("\n", deck.ConvertAll(card => card.Name).ToArray()));
                deck.RemoveRange(Constants.NumCardsPerDeck, deck.Count - Constants.NumCardsPerDeck);
                return;
            }
            
            var numCardsMissing = Constants.NumCardsPerDeck - deck.Count;
            var remainingCards = FoundCardCollection.Except(deck);
            var remainingCardCount = remainingCards.Count;
            // When the found cards outside this deck cannot fill it, default deck cards are
            // discovered; each pass of the for loop discovers at most one card, skipping default
            // names that are already found.
            if (numCardsMissing > remainingCardCount)
            {
                var defaultDeckIndex = 0;
                for (int i = 0, len = numCardsMissing - remainingCardCount; i < len; i++)
                {
                    PlayerCard cardToAdd = null;
                    while(cardToAdd == null && defaultDeckIndex < PlayerProperties.DefaultDeckCardNames.Count)
                    {
                        cardToAdd = NotFoundCardCollection.Find(x => x.Name == PlayerProperties.DefaultDeckCardNames[defaultDeckIndex]);
                        if(cardToAdd != null)
                        {
                            // DiscoverCard also appends the card to every deck with room, possibly
                            // this one, which is why the count is taken again below.
                            DiscoverCard(cardToAdd, CardFoundSource.Undefined, 0);
                        }
                        ++defaultDeckIndex;
                    }
                }
            }

            deck.RemoveAll(card => card == null);

            // Recomputed because discoveries may have changed both the deck and the found
            // collection since the first count.
            remainingCards = FoundCardCollection.Except(deck);
            numCardsMissing = Constants.NumCardsPerDeck - deck.Count;

            for (int i = 0, len = numCardsMissing; i < len; i++)
            {
                // Each pick is removed from the pool, so one card cannot fill two slots in the
                // same pass.
                PlayerCard card = remainingCards.PickRandom();
                remainingCards.Remove(card);

                deck.Add(card);
            }
        }

        /// <summary>
        /// Writes every value under the same keys Deserialize reads; decks are stored as card
        /// names, and the not-found collection is not written because it is rebuilt from the
        /// catalogue on load.
        /// </summary>
        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            
            DictionaryField.Set(storage, LevelKey, Level);
            DictionaryField.Set(storage, ExperienceKey, Experience);
            DictionaryField.Set(storage, CoinsKey, Coins);
            DictionaryField.Set(storage, DiamondsKey, Diamonds);
            DictionaryField.Set(storage, TrophiesKey, Trophies);
            DictionaryField.Set(storage, BattlesWonKey, BattlesWon);
            DictionaryField.Set(storage, BattlesLostKey, BattlesLost);
            DictionaryField.Set(storage, PvpBattlesWonKey, PvpBattlesWon);
            DictionaryField.Set(storage, PvpBattlesLostKey, PvpBattlesLost);
            DictionaryField.Set(storage, FoundCollectionKey, SubListDictionary<PlayerCard>.ToStorage(FoundCardCollection));
            DictionaryField.Set(storage, BattleDeckAKey, SubList<string>.ToStorage(DeckToCardNames(BattleDeckA)));
            DictionaryField.Set(storage, BattleDeckBKey, SubList<string>.ToStorage(DeckToCardNames(BattleDeckB)));
            DictionaryField.Set(storage, BattleDeckCKey, SubList<string>.ToStorage(DeckToCardNames(BattleDeckC)));
            DictionaryField.Set(storage, ActiveDeckIndexKey, _activeDeckIndex);
            DictionaryField.Set(storage, ActiveDeckPowerKey, ActiveDeckPower);
            DictionaryField.Set(storage, NewlyAddedCardNamesKey, SubList<string>.ToStorage(NewlyAddedCardNames));

            return storage;
        }

        #endregion
    }
}
