/*
 * Tracks which one-shot tutorials the player has finished, keeps a live object for each unfinished
 * one, and starts at most one at a time in response to scene loads, view changes, alerts and
 * battle animations. The constructor rebuilds state from a storage dictionary. Initialize then
 * hooks the scene loader, and the scene handlers attach and detach the per-scene UI and alert
 * handlers. Those handlers run checks and call AttemptToStartTutorial, which records the current
 * key and calls OnTutorialStarted. Running tutorials call back into EndCurrentTutorial, which can
 * move their key into the finished list, and Serialize writes the finished list and flags back
 * out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MELROREN.Controller;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using MELROREN.Battle;
using MELROREN.Battle.Card;
using MELROREN.SceneLoading;
using MELROREN.CardPacks;
using MELROREN.UI;
using IXBERO.UI;
using IXBERO.AlertSystem;
using MELROREN.Properties;

namespace MELROREN.Tutorial
{
    /// <summary>
    /// Lifecycle is construct with saved storage, call Initialize to receive scene events, and call
    /// Delete to stop them; Serialize may be called at any point to capture progress.
    /// </summary>
    public class TutorialController : IController
    {
        #region Fields

        /// <summary>
        /// These key strings are stored in the finished list and saved with it, so changing a value
        /// makes a previously finished tutorial count as unfinished on the next load.
        /// </summary>
        public const string BattleTutorial_01Key = "Battle_01_Tutorial";
        public const string BattleTutorial_02Key = "Battle_02_Tutorial";
        public const string BattleTutorial_03Key = "Battle_03_Tutorial";

        public const string DeckViewTutorialKey = "DeckViewTutorial";
        public const string WorldViewTutorialKey = "WorldViewTutorial";
        public const string FirstOfficialBattleTutorialKey = "FirstOfficialBattleTutorial";
        public const string CardPacksTutorialKey = "CardPacksTutorial";
        public const string NewCardsInDeckTutorialKey = "NewCardsInDeckTutorial";
        public const string CoinsTutorialKey = "CoinsTutorial";
        public const string UpgradeCardsTutorialKey = "UpgradeCardsTutorial";
        public const string AbilitiesTutorialKey = "AbilitiesTutorial";
        public const string PlayerLevelUpTutorialKey = "PlayerLevelUpTutorial";
        public const string BossBattleTutorialKey = "BossBattleTutorial";
        public const string BattlegroundTutorialKey = "BattlegroundTutorial";
        public const string PreviousBattlegroundsTutorialKey = "PreviousBattlegroundsTutorial";
        public const string ReplayBattlegroundsTutorialKey = "ReplayBattlegroundsTutorial";
        public const string CardPackDiscountTutorialKey = "CardPackDiscountTutorial";
        public const string TraitIconTutorialKey = "TraitIconTutorial";
        public const string StartingCardPackTutorialKey = "StartingCardPack";

        /// <summary>
        /// Names of entries in the storage dictionary handled by Deserialize and Serialize, kept
        /// separate from the tutorial keys above.
        /// </summary>
        private const string RemainingTutorialsKey = "RemainingTutorials";
        private const string FinishedTutorialsKey = "FinishedTutorials";
        private const string DeckViewSeenKey = "DeckViewSeen";
        private const string CampaignButtonShownKey = "CampaignButtonShown";
        private const string StoreBadgeShownKey = "StoreBadgeShown";
        private const string CardCollectionBadgeShownKey = "CardCollectionBadgeShown";
        private const string TutorialCardPack2GivenKey = "TutorialCardPack2Given";
        private const string AbilitiesTutorialStorageKey = "AbilitiesTutorialStorage";
        private const string ScrolledToCardPackDiscountsKey = "ScrolledToCardPackDiscounts";

        /// <summary>
        /// Key of the running tutorial. EndCurrentTutorial and Deserialize reset it so it matches
        /// no remaining tutorial, and CurrentTutorial then returns null, which is the "nothing
        /// running" state every start check relies on.
        /// </summary>
        private string _currentTutorialKey = string.Empty;
        private bool _tutorialCardPack2Given;
        /// <summary>
        /// The three badge flags read true when a badge should be displayed: the Set*BadgeShown
        /// methods raise them, and showing the related view (or loading the world map, for the
        /// campaign badge) lowers them again.
        /// </summary>
        private bool _campaignViewBadgeShown;
        private bool _storeBadgeShown;
        private bool _cardCollectionBadgeShown;
        private bool _scrolledToCardPackDiscounts;
        /// <summary>
        /// Finished keys, loaded from and saved to storage; a key enters here only through
        /// EndCurrentTutorial with markAsFinished set.
        /// </summary>
        private List<string> _finishedTutorials;
        /// <summary>
        /// One tutorial object per unfinished key, built in Deserialize; an entry is removed when
        /// its tutorial is marked finished, so finished tutorials have no object.
        /// </summary>
        private Dictionary<string, TutorialBase> _remainingTutorials;
        /// <summary>
        /// Set only while the BattleView scene is loaded, giving BattleController its source.
        /// </summary>
        private BattleSceneEntryPoint _battleEntryPoint;
        #endregion

        /// <summary>
        /// Deserializes the current data in the storage
        /// </summary>
        public TutorialController(Dictionary<string, object> storage)
        {
            // Only rebuilds state here; no events are subscribed until Initialize is called.
            Deserialize(storage);
        }

        #region Properties
        /// <summary>
        /// Master list of tutorial keys; Deserialize walks it in this order, and any key added here
        /// needs a matching case in CreateTutorial or it is logged and gets no object.
        /// </summary>
        public static IEnumerable<string> Tutorials
        {
            get
            {
                yield return BattleTutorial_01Key;
                yield return BattleTutorial_02Key;
                yield return BattleTutorial_03Key;
                yield return StartingCardPackTutorialKey;
                yield return DeckViewTutorialKey;
                yield return WorldViewTutorialKey;
                yield return FirstOfficialBattleTutorialKey;
                yield return CardPacksTutorialKey;
                yield return NewCardsInDeckTutorialKey;
                yield return CoinsTutorialKey;
                yield return UpgradeCardsTutorialKey;
                yield return AbilitiesTutorialKey;
                yield return PlayerLevelUpTutorialKey;
                yield return BossBattleTutorialKey;
                yield return BattlegroundTutorialKey;
                yield return PreviousBattlegroundsTutorialKey;
                yield return ReplayBattlegroundsTutorialKey;
                yield return CardPackDiscountTutorialKey;
                yield return TraitIconTutorialKey;
            }
        }
        /// <summary>
        /// Only usable while the abilities tutorial is unfinished; once EndCurrentTutorial removes
        /// its entry, the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public AbilitiesTutorial AbilitiesTutorial { get { return _remainingTutorials[AbilitiesTutorialKey] as AbilitiesTutorial; } }
        #endregion

        #region Event handlers
        /// <summary>
        /// Runs before a scene's entry points initialize and attaches handlers for that scene; each
        /// += here is mirrored by a -= in OnSceneWillUnload, because reloading a scene without the
        /// removal would add a second subscription and run each handler twice.
        /// </summary>
        private void OnSceneWillLoad(string sceneName)
        {
            if (sceneName == "Main")
            {
                // Current view stuff
                UIBehaviourSingleton<NavigationController>.Instance.ViewShownEvent += OnViewShown;
                UIBehaviourSingleton<NavigationController>.Instance.ViewHidingEvent += OnViewHiding;

                // Stuff after opening a card pack
                UIBehaviourSingleton<NavigationController>.Instance.GetViewOfType<CardPackView>().CardPackShowingEvent += OnCardPackOpened;

                // Stuff after level up
                AlertController.Instance.GetAlert<LevelupAlert>().ShownEvent += OnLevelupAlertShown;
                AlertController.Instance.GetAlert<LevelupAlert>().HiddenEvent += OnLevelupAlertHidden;
            }
            else if (sceneName == "WorldMap")
            {
                // Stuff after clicking on a card on the world map
                AlertController.Instance.GetAlert<CardInfoAlert>().ShownEvent += OnCardInfoAlertShown;
            }
            else if (sceneName == "BattleView")
            {
                // Stuff after clicking on a card in battle
                AlertController.Instance.GetAlert<CardInfoAlert>().ShownEvent += OnCardInfoAlertShown;

                // Used to keep a reference to the battlecontroller 
                _battleEntryPoint = GameObject.FindObjectOfType<BattleSceneEntryPoint>();
            }
        }

        /// <summary>
        /// After the world map finishes loading, the campaign badge is lowered and at most one
        /// tutorial is attempted, in priority order: world map, then previous battlegrounds, then
        /// battleground.
        /// </summary>
        private void OnSceneDidLoad(string sceneName)
        {
            if (sceneName == "WorldMap")
            {
                _campaignViewBadgeShown = false;
                if (ShouldStartWorldMapTutorial())
                {
                    AttemptToStartTutorial(WorldViewTutorialKey);
                }
                else if (ShouldStartPreviousBattlegroundsTutorial())
                {
                    AttemptToStartTutorial(PreviousBattlegroundsTutorialKey);
                }
                else
                {
                    // Territory selection is only hooked in this last branch, so when one of the
                    // first two tutorials is chosen, selecting territories on that visit does not
                    // try the battleground tutorial.
                    MapViewDirector mapViewDirector = GameObject.FindObjectOfType<MapViewDirector>();
                    if (mapViewDirector != null)
                    {
                        mapViewDirector.OnTerritorySelectedEvent += OnBattlegroundSelected;
                        // The currently shown territory is checked at once, so landing directly on
                        // a later territory (index 1 or more) can start the battleground tutorial
                        // without a selection.
                        if (ShouldStartBattlegroundTutorial(mapViewDirector.CurrentTerritoryIndex))
                        {
                            AttemptToStartTutorial(BattlegroundTutorialKey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches exactly the handlers OnSceneWillLoad attached for the same scene name.
        /// </summary>
        private void OnSceneWillUnload(string sceneName)
        {
            if (sceneName == "Main")
            {
                // Current view stuff
                UIBehaviourSingleton<NavigationController>.Instance.ViewShownEvent -= OnViewShown;
                UIBehaviourSingleton<NavigationController>.Instance.ViewHidingEvent -= OnViewHiding;

                // Stuff after opening a card pack
                UIBehaviourSingleton<NavigationController>.Instance.GetViewOfType<CardPackView>().CardPackShowingEvent -= OnCardPackOpened;

                // Stuff after level up
                AlertController.Instance.GetAlert<LevelupAlert>().ShownEvent -= OnLevelupAlertShown;
                AlertController.Instance.GetAlert<LevelupAlert>().HiddenEvent -= OnLevelupAlertHidden;
            }
            else if (sceneName == "WorldMap")
            {
                // Stuff after clicking on a card on the world map
                AlertController.Instance.GetAlert<CardInfoAlert>().ShownEvent -= OnCardInfoAlertShown;
            }
            else if (sceneName == "BattleView")
            {
                // Stuff after clicking on a card in battle
                AlertController.Instance.GetAlert<CardInfoAlert>().ShownEvent -= OnCardInfoAlertShown;

                // Cleared so BattleController returns null once the battle scene is gone.
                _battleEntryPoint = null;
            }
        }

        /// <summary>
        /// Dispatches on the view's name; an unrecognised name does nothing.
        /// </summary>
        private void OnViewShown(ViewController view)
        {
            // Stuff after changing to card collection view
            if (view.name == "CardCollectionView")
            {
                _cardCollectionBadgeShown = false;
                // For the card collection only the first matching tutorial is attempted: deck view
                // until finished, then new cards when the active deck holds unchosen cards, then
                // upgrades when any card can be upgraded.
                if (!HasFinishedTutorial(DeckViewTutorialKey))
                {
                    AttemptToStartTutorial(DeckViewTutorialKey);
                }
                else if (!HasFinishedTutorial(NewCardsInDeckTutorialKey) && RootController.Instance.Player.FoundUnchosenCardCollectionInActiveDeck.Count != 0)
                {
                    AttemptToStartTutorial(NewCardsInDeckTutorialKey);
                }
                else if (!HasFinishedTutorial(UpgradeCardsTutorialKey) && RootController.Instance.Player.GetUpgradableCards().Count > 0)
                {
                    AttemptToStartTutorial(UpgradeCardsTutorialKey);
                }
            }
            // Stuff after changing to campaign view
            else if (view.name == "CampaignView")
            {
                _campaignViewBadgeShown = false;
                if (ShouldStartCardPacksTutorial())
                {
                    AttemptToStartTutorial(CardPacksTutorialKey);
                }
            }
            // Stuff after changing to shop view
            else if (view.name == "ShopView")
            {
                _storeBadgeShown = false;
            }
            // Stuff after changing to card info view
            else if(view.name == "CardInfoView")
            {
                // The cast assumes the view named CardInfoView is a CardInfoViewController. The
                // handler is subscribed for later level changes and also called once now, so the
                // level already on screen is checked; OnViewHiding removes the subscription.
                CardInfoViewController cardInfoViewController = (CardInfoViewController)view;
                cardInfoViewController.CardAtLevelShownEvent += OnCardAtLevelShown;
                OnCardAtLevelShown(cardInfoViewController.CurrentPresenter, cardInfoViewController.Card.Properties, cardInfoViewController.ShowingLevel);
            }
        }

        private void OnViewHiding(ViewController view)
        {
            // Stuff after changing to card info view
            if (view.name == "CardInfoView")
            {
                CardInfoViewController cardInfoViewController = (CardInfoViewController)view;
                cardInfoViewController.CardAtLevelShownEvent -= OnCardAtLevelShown;
            }
        }

        /// <summary>
        /// Shared by the card info view and the card info alert. It starts the trait icon tutorial
        /// for the first trait a card has at the shown level; a card with no traits at that level
        /// returns early.
        /// </summary>
        private void OnCardAtLevelShown(CardAtLevelPresenter card, CardProperties properties, int level)
        {
            List<CardProperties.Trait> traits = properties.GetTraitsAtLevel(level);
            if (traits.Count == 0) return;
            // The cast is valid only because AttemptToStartTutorial just made TraitIconTutorialKey
            // current, and CreateTutorial builds a TraitIconTutorial for that key.
            if (AttemptToStartTutorial(TraitIconTutorialKey))
            {
                ((TraitIconTutorial)CurrentTutorial).SetData(card, traits[0]);
            }
        }

        /// <summary>
        /// The starting card pack tutorial is tied to the Tutorial1 pack type. Other tutorial pack
        /// types are ignored, and any remaining pack is checked for the coins case.
        /// </summary>
        private void OnCardPackOpened(CardPack claimedPack)
        {
            if (claimedPack.Properties.PackType == CardPackType.Tutorial1)
            {
                AttemptToStartTutorial(StartingCardPackTutorialKey);
            }
            else if (!CardPack.TutorialPacks.Contains(claimedPack.Properties.PackType))
            {
                // Coins tutorial requires both a coin effect and a card effect whose card name
                // already appears in the player's found collection, i.e. the pack contained a
                // duplicate of an owned card alongside coins.
                if (claimedPack.Effects.Contains(x => x is CoinEffect) && claimedPack.Effects.Contains(x => x is CardEffect && RootController.Instance.Player.FoundCardCollection.Contains(card => card.Name == ((CardEffect)x).Name)))
                {
                    AttemptToStartTutorial(CoinsTutorialKey);
                }
            }
        }

        /// <summary>
        /// Attempts the level-up tutorial when the level-up alert appears; it is refused while
        /// another tutorial is running.
        /// </summary>
        private void OnLevelupAlertShown(Alert alert)
        {
            if (!HasFinishedTutorial(PlayerLevelUpTutorialKey))
            {
                AttemptToStartTutorial(PlayerLevelUpTutorialKey);
            }
        }

        /// <summary>
        /// Once the level-up alert closes, the discount tutorial is attempted if the player's level
        /// has reached the configured threshold (for a threshold of 5: level 5 passes, level 4 does
        /// not).
        /// </summary>
        private void OnLevelupAlertHidden(Alert alert)
        {
            if (!HasFinishedTutorial(CardPackDiscountTutorialKey) && ShouldStartCardPackDiscountTutorial())
            {
                AttemptToStartTutorial(CardPackDiscountTutorialKey);
            }
        }

        /// <summary>
        /// The cast assumes the alert raised here is a CardInfoAlert. It forwards the alert's card
        /// presenter, properties and level to the same trait check used by the card info view.
        /// </summary>
        private void OnCardInfoAlertShown(Alert alert)
        {
            CardInfoAlert cardInfoAlert = (CardInfoAlert)alert;
            OnCardAtLevelShown(cardInfoAlert.Card, cardInfoAlert.Card.Card, cardInfoAlert.Card.CardLevel);
        }

        /// <summary>
        /// Fired by the map director on territory selection; index 0 never qualifies, see
        /// ShouldStartBattlegroundTutorial.
        /// </summary>
        private void OnBattlegroundSelected(int battlegroundIndex)
        {
            if (ShouldStartBattlegroundTutorial(battlegroundIndex))
            {
                AttemptToStartTutorial(BattlegroundTutorialKey);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null both when no key is set and when the key's tutorial has already been
        /// removed as finished.
        /// </summary>
        public TutorialBase CurrentTutorial 
        {
            get 
            {
                if (!_remainingTutorials.ContainsKey(_currentTutorialKey)) 
                {
                    return null; 
                } 

                return _remainingTutorials[_currentTutorialKey];
            } 
        }

        /// <summary>
        /// Read-only views of the badge flags; see the field notes for when they flip.
        /// </summary>
        public bool ShouldShowCampaignViewBadge { get { return _campaignViewBadgeShown; } }
        public bool ShouldShowStoreBadge { get { return _storeBadgeShown; } }
        public bool ShouldShowCardCollectionBadge { get { return _cardCollectionBadgeShown; } }

        /// <summary>
        /// Plain flags for other code to read and set; their values reach storage only through the
        /// dictionary Serialize returns.
        /// </summary>
        public bool IsTutorialCardPack2Given
        {
            get { return _tutorialCardPack2Given; }
            set { _tutorialCardPack2Given = value; }
        }
        public bool HasScrolledToCardPacksInShop
        {
            get { return _scrolledToCardPackDiscounts; }
            set { _scrolledToCardPackDiscounts = value; }
        }

        /// <summary>
        /// Null outside the battle scene; callers such as StartAbilitiesTutorial test for this
        /// before using it.
        /// </summary>
        public BattleControllerBase BattleController
        {
            get
            {
                if (_battleEntryPoint != null)
                {
                    return _battleEntryPoint.CurrentBattleController;
                }
                return null;
            }
        }

        /// <summary>
        /// Undoes Initialize by detaching the three loader handlers.
        /// </summary>
        public void Delete()
        {
            Loader.InitializingEntryPointsEvent -= OnSceneWillLoad;
            Loader.SceneLoadedEvent -= OnSceneDidLoad;
            Loader.UnloadingSceneEvent -= OnSceneWillUnload;
        }

        /// <summary>
        /// Each call adds another subscription to the loader events, so it should be paired with
        /// Delete rather than called twice.
        /// </summary>
        public void Initialize()
        {
            Loader.InitializingEntryPointsEvent += OnSceneWillLoad;
            Loader.SceneLoadedEvent += OnSceneDidLoad;
            Loader.UnloadingSceneEvent += OnSceneWillUnload;
        }

        /// <summary>
        /// Missing flags default to false, and a missing finished list is created empty. The
        /// current key is reset, so after loading no tutorial is running even if one was active
        /// when the data was saved.
        /// </summary>
        private void Deserialize(Dictionary<string, object> storage)
        {
            _tutorialCardPack2Given = StorageHelpers.DictionaryField.Get(storage, false, TutorialCardPack2GivenKey);
            _campaignViewBadgeShown = StorageHelpers.DictionaryField.Get(storage, false, CampaignButtonShownKey);
            _storeBadgeShown = StorageHelpers.DictionaryField.Get(storage, false, StoreBadgeShownKey);
            _cardCollectionBadgeShown = StorageHelpers.DictionaryField.Get(storage, false, CardCollectionBadgeShownKey);
            _scrolledToCardPackDiscounts = StorageHelpers.DictionaryField.Get(storage, false, ScrolledToCardPackDiscountsKey);

            _finishedTutorials = StorageHelpers.SubList<string>.DeserializeOrCreateList(storage, FinishedTutorialsKey);
            _remainingTutorials = new Dictionary<string, TutorialBase>();
            _currentTutorialKey = string.Empty;

            // Objects are built only for unfinished keys, so finished tutorials are never
            // constructed; a key CreateTutorial does not recognise is logged and skipped rather
            // than stored as null.
            foreach (string tutorialKey in Tutorials)
            {
                if (HasFinishedTutorial(tutorialKey))
                {
                    continue;
                }

                TutorialBase newTutorial = CreateTutorial(tutorialKey, storage);

                if (newTutorial == null)
                {
                    Debug.LogErrorFormat("Found an invalid tutorial key: {0}", tutorialKey);
                    continue;
                }

                _remainingTutorials[tutorialKey] = newTutorial;
            }
        }

        /// <summary>
        /// Builds a fresh dictionary each call. Apart from the abilities tutorial, the remaining
        /// tutorial objects hold nothing that is saved, so they are rebuilt from their keys on
        /// load.
        /// </summary>
        public Dictionary<string, object> Serialize()
        {
            var serializedTutorial = new Dictionary<string, object>();

            StorageHelpers.DictionaryField.Set(serializedTutorial, FinishedTutorialsKey, StorageHelpers.SubList<string>.ToStorage(_finishedTutorials));
            StorageHelpers.DictionaryField.Set(serializedTutorial, TutorialCardPack2GivenKey, _tutorialCardPack2Given);
            StorageHelpers.DictionaryField.Set(serializedTutorial, CampaignButtonShownKey, _campaignViewBadgeShown);
            StorageHelpers.DictionaryField.Set(serializedTutorial, StoreBadgeShownKey, _storeBadgeShown);
            StorageHelpers.DictionaryField.Set(serializedTutorial, CardCollectionBadgeShownKey, _cardCollectionBadgeShown);
            // The abilities tutorial's own state is written only while it is unfinished; after it
            // is finished its sub-dictionary is left out of the output.
            if (_remainingTutorials.ContainsKey(AbilitiesTutorialKey))
            {
                AbilitiesTutorial tutorial = _remainingTutorials[AbilitiesTutorialKey] as AbilitiesTutorial;
                StorageHelpers.DictionaryField.Set(serializedTutorial, AbilitiesTutorialStorageKey, tutorial.Serialize());
            }
            StorageHelpers.DictionaryField.Set(serializedTutorial, ScrolledToCardPackDiscountsKey, _scrolledToCardPackDiscounts);
            return serializedTutorial;
        }

        #endregion

        #region Tutorial checkers
        /// <summary>
        /// Checks for battle tutorial
        /// </summary>
        public bool ShouldStartBattleTutorial()
        {
            // True while any of the three introductory battle tutorials is unfinished; evaluation
            // stops at the first one that is.
            return ShouldStartBattleTutorial01() || ShouldStartBattleTutorial02() || ShouldStartBattleTutorial03();
        }

        /// <summary>
        /// Checks for battle tutorial 0
        /// </summary>
        public bool ShouldStartBattleTutorial01()
        {
            return !HasFinishedTutorial(BattleTutorial_01Key);
        }

        /// <summary>
        /// Checks for battle tutorial 1
        /// </summary>
        public bool ShouldStartBattleTutorial02()
        {
            return !HasFinishedTutorial(BattleTutorial_02Key);
        }

        /// <summary>
        /// Checks for battle tutorial 2
        /// </summary>
        public bool ShouldStartBattleTutorial03()
        {
            return !HasFinishedTutorial(BattleTutorial_03Key);
        }

        /// <summary>
        /// Checks if the first official battle tutorial should start
        /// </summary>
        public bool ShouldStartFirstOfficialBattleTutorial()
        {
            // Becomes true only after all three introductory battle tutorials are finished and
            // this one is not.
            return !HasFinishedTutorial(FirstOfficialBattleTutorialKey) && HasFinishedTutorial(BattleTutorial_01Key) && HasFinishedTutorial(BattleTutorial_02Key) && HasFinishedTutorial(BattleTutorial_03Key);
        }

        /// <summary>
        /// Checks if the card pack tutorial should start
        /// </summary>
        public bool ShouldStartCardPacksTutorial()
        {
            // Requires at least one card pack slot to be filled, so the tutorial has a pack to
            // point at.
            return !HasFinishedTutorial(CardPacksTutorialKey) && !RootController.Instance.CardPackController.AllSlotsEmpty;
        }

        /// <summary>
        /// Checks if the battle tutorial of a boss should start at the given checkpoint
        /// </summary>
        public bool ShouldStartBossBattleTutorial(CheckpointData checkpoint)
        {
            // The null test comes first so the checkpoint methods are never called on null; only a
            // boss checkpoint in territory index 0 qualifies.
            return (checkpoint != null) && !HasFinishedTutorial(BossBattleTutorialKey) && checkpoint.IsBossCheckpoint() && checkpoint.GetTerritory().Index == 0;
        }

        /// <summary>
        /// Checks if the world map tutorial should start
        /// </summary>
        public bool ShouldStartWorldMapTutorial()
        {
            return !HasFinishedTutorial(WorldViewTutorialKey);
        }

        /// <summary>
        /// Checks if the battleground tutorial has to be shown
        /// </summary>
        public bool ShouldStartBattlegroundTutorial(int shownBattlegroundIndex)
        {
            // Index 0 is excluded, so the tutorial is shown only for later territories, e.g. index
            // 0 gives false and index 1 gives true while unfinished.
            return !HasFinishedTutorial(BattlegroundTutorialKey) && shownBattlegroundIndex > 0;
        }

        /// <summary>
        /// Checks if the previous battlegrounds tutorial has to be shown
        /// </summary>
        public bool ShouldStartPreviousBattlegroundsTutorial()
        {
            if (HasFinishedTutorial(PreviousBattlegroundsTutorialKey))
            {
                return false;
            }

            // Looks up the world map entry point in the loaded scene; without one the tutorial
            // cannot be judged and is skipped.
            WorldMapSceneEntryPoint entryPoint = GameObject.FindObjectOfType<WorldMapSceneEntryPoint>();
            if (entryPoint == null)
            {
                return false;
            }

            // Needs arrival from a lost battle whose checkpoint territory index is at least 1; a
            // loss in territory 0 gives false, a loss in territory 2 gives true.
            return entryPoint.NavigatedFromLostBattle && !(entryPoint.LostBattleCheckpoint.TerritoryIndex < 1);
        }

        /// <summary>
        /// Checks if the replay battlegrounds tutorial has to be shown
        /// </summary>
        public bool ShouldStartReplayBattlegroundsTutorial()
        {
            return !HasFinishedTutorial(ReplayBattlegroundsTutorialKey);
        }

        /// <summary>
        /// Checks if the card discount tutorial alert has to be shown
        /// </summary>
        public bool ShouldStartCardPackDiscountTutorial()
        {
            // A new properties object is built on each call to read the threshold, which is
            // compared with the player's current level.
            var abTestProperties = new ABTestProperties();
            return abTestProperties.CardPackDiscountPlayerLevel <= RootController.Instance.Player.Level;
        }
        #endregion

        #region Public tutorial calls
        /// <summary>
        /// Ends the current tutorial and marks it as finished if we say so. (This is used in the tutorial itself)
        /// </summary>
        public void EndCurrentTutorial(bool markAsFinished = true)
        {
            // The tutorial is captured before its entry is removed, because once removed
            // CurrentTutorial would return null and OnTutorialEnded could not be reached.
            var currentTutorial = CurrentTutorial;

            if (currentTutorial == null)
            {
                Debug.LogError("There is no current tutorial. This method shouldn't be called.");
                return;
            }

            // Passing false leaves the tutorial in the remaining set, so it can be started again
            // later.
            if (markAsFinished)
            {
                _finishedTutorials.Add(_currentTutorialKey);
                _remainingTutorials.Remove(_currentTutorialKey);
            }

            // Runs before the key is cleared; if the tutorial was marked finished, CurrentTutorial
            // already returns null inside OnTutorialEnded, otherwise it still returns this
            // tutorial.
            currentTutorial.OnTutorialEnded();
            // Clearing the key last is what lets AttemptToStartTutorial accept a new tutorial.
            _currentTutorialKey = string.Empty;
        }

        /// <summary>
        /// Start a new battle tutorial if needed
        /// </summary>
        public BattleTutorialBase StartNextBattleTutorial()
        {
            // Attempts only the first unfinished battle tutorial in order 01, 02, 03. When all
            // three are finished and nothing is running, the returned value is null.
            if (!HasFinishedTutorial(BattleTutorial_01Key))
            {
                StartBattleTutorial_01();
            }
            else if (!HasFinishedTutorial(BattleTutorial_02Key))
            {
                StartBattleTutorial_02();
            }
            else if (!HasFinishedTutorial(BattleTutorial_03Key))
            {
                StartBattleTutorial_03();
            }

            return (BattleTutorialBase)CurrentTutorial;
        }

        /// <summary>
        /// Starts the battle 0 tutorial
        /// </summary>
        public void StartBattleTutorial_01()
        {
            AttemptToStartTutorial(BattleTutorial_01Key);
        }

        /// <summary>
        /// Starts the battle 1 tutorial
        /// </summary>
        public void StartBattleTutorial_02()
        {
            AttemptToStartTutorial(BattleTutorial_02Key);
        }

        /// <summary>
        /// Starts the battle 2 tutorial
        /// </summary>
        public void StartBattleTutorial_03()
        {
            AttemptToStartTutorial(BattleTutorial_03Key);
        }

        /// <summary>
        /// Starts the first official battle tutorial
        /// </summary>
        public void StartFirstOfficialBattleTutorial()
        {
            AttemptToStartTutorial(FirstOfficialBattleTutorialKey);
        }

        /// <summary>
        /// Starts the boss battle tutorial
        /// </summary>
        public void StartBossBattleTutorial()
        {
            AttemptToStartTutorial(BossBattleTutorialKey);
        }

        /// <summary>
        /// Starts the ability tutorial
        /// It will start monitoring battlecontrollers player plays a card and vice versa
        /// </summary>
        public void StartAbilitiesTutorial()
        {
            // Does not start the tutorial directly; it watches drawn and opponent-played cards,
            // and ProcessPlayedCard starts it when the tutorial reports a card worth explaining.
            // Outside a battle it does nothing, and OnBattleEnded removes these handlers.
            if (BattleController == null)
            {
                return;
            }
            BattleController.BattlePresenter.OpponentPlayAnimationFinishedEvent += OnOpponentPlayedCard;
            BattleController.BattlePresenter.HandCardDrawAnimationFinishedEvent += OnHandCardDrawn;
            BattleController.OnBattleDidEndEvent += OnBattleEnded;
        }

        /// <summary>
        /// Starts the replay battlegrounds tutorial
        /// </summary>
        public void StartReplayBattlegroundsTutorial()
        {
            AttemptToStartTutorial(ReplayBattlegroundsTutorialKey);
        }

        /// <summary>
        /// The three setters raise their badge flags; the matching views lower them again in
        /// OnViewShown, or OnSceneDidLoad for the campaign badge.
        /// </summary>
        public void SetCampaignViewBadgeShown()
        {
            _campaignViewBadgeShown = true;
        }

        public void SetStoreBadgeShown()
        {
            _storeBadgeShown = true;
        }

        public void SetCardCollectionBadgeShown()
        {
            _cardCollectionBadgeShown = true;
        }
        #endregion

        #region Private helper methods

        /// <summary>
        /// Refuses when any tutorial is running or the key is finished, and returns whether it
        /// started, which callers like OnCardAtLevelShown use before configuring the tutorial. The
        /// key must have an entry in the remaining set, otherwise the indexer throws.
        /// </summary>
        private bool AttemptToStartTutorial(string tutorialKey)
        {
            if (CurrentTutorial != null || HasFinishedTutorial(tutorialKey))
            {
                return false;
            }

            _currentTutorialKey = tutorialKey;
            _remainingTutorials[tutorialKey].OnTutorialStarted();

            return true;
        }

        /// <summary>
        /// Linear search of the finished list; every should-start check and start attempt goes
        /// through here.
        /// </summary>
        public bool HasFinishedTutorial(string tutorialKey)
        {
            return _finishedTutorials.Contains(tutorialKey);
        }

        /// <summary>
        /// Maps each key to a new tutorial object holding a reference back to this controller; the
        /// abilities tutorial also receives its saved sub-dictionary, created if absent. Unknown
        /// keys yield null, which Deserialize logs and skips.
        /// </summary>
        private TutorialBase CreateTutorial(string key, Dictionary<string, object> storage)
        {
            switch (key)
            {
                case BattleTutorial_01Key:
                    return new BattleTutorial_01(this);
                case BattleTutorial_02Key:
                    return new BattleTutorial_02(this);
                case BattleTutorial_03Key:
                    return new BattleTutorial_03(this);
                case DeckViewTutorialKey:
                    return new DeckViewTutorial(this);
                case WorldViewTutorialKey:
                    return new WorldMapTutorial(this);
                case FirstOfficialBattleTutorialKey:
                    return new FirstOfficialBattleTutorial(this);
                case CardPacksTutorialKey:
                    return new CardPacksTutorial(this);
                case NewCardsInDeckTutorialKey:
                    return new NewCardsInDeckTutorial(this);
                case CoinsTutorialKey:
                    return new CoinsTutorial(this);
                case UpgradeCardsTutorialKey:
                    return new UpgradeCardsTutorial(this);
                case AbilitiesTutorialKey:
                    return new AbilitiesTutorial(this, StorageHelpers.SubDictionary.GetOrCreate(storage, AbilitiesTutorialStorageKey));
                case PlayerLevelUpTutorialKey:
                    return new PlayerLevelUpTutorial(this);
                case BossBattleTutorialKey:
                    return new BossBattleTutorial(this);
                case BattlegroundTutorialKey:
                    return new BattlegroundTutorial(this);
                case PreviousBattlegroundsTutorialKey:
                    return new PreviousBattlegroundsTutorial(this);
                case ReplayBattlegroundsTutorialKey:
                    return new ReplayBattlegroundsTutorial(this);
                case CardPackDiscountTutorialKey:
                    return new CardPackDiscountTutorial(this);
                case TraitIconTutorialKey:
                    return new TraitIconTutorial(this);
                case StartingCardPackTutorialKey:
                    return new StartingCardPackTutorial(this);
            }
            return null;
        }

        /// <summary>
        /// Detaches the three battle handlers attached by StartAbilitiesTutorial. A running
        /// abilities tutorial is ended without being marked finished, so it stays in the remaining
        /// set for a later battle.
        /// </summary>
        private void OnBattleEnded()
        {
            BattleController.BattlePresenter.OpponentPlayAnimationFinishedEvent -= OnOpponentPlayedCard;
            BattleController.BattlePresenter.HandCardDrawAnimationFinishedEvent -= OnHandCardDrawn;
            BattleController.OnBattleDidEndEvent -= OnBattleEnded;
            if (CurrentTutorial is AbilitiesTutorial)
            {
                CurrentTutorial.EndTutorial(markAsFinished: false, hideTutorialModal: true);
            }
        }

        /// <summary>
        /// Cards drawn into the player's hand and cards played by the opponent both feed the same
        /// check; the opponent's presenter is unwrapped to its original card.
        /// </summary>
        private void OnHandCardDrawn(HandCardPresenter presenter, int index)
        {
            ProcessPlayedCard(presenter.Card, index);
        }

        private void OnOpponentPlayedCard(BattleCardPresenter presenter, int index)
        {
            ProcessPlayedCard(presenter.Card.OriginalCard, index);
        }

        /// <summary>
        /// A null card means the reported position held no card, so a warning is logged and nothing
        /// else happens.
        /// </summary>
        private void ProcessPlayedCard(PlayerCard card, int index)
        {
            if (card == null)
            {
                Debug.LogWarningFormat("[TutorialController/AbilitiesTutorial] index received ({0}) is not a filled position, something went wrong here!", index);
                return;
            }

            // Once the abilities tutorial is finished there is nothing to track.
            if (!_remainingTutorials.ContainsKey(AbilitiesTutorialKey))
            {
                return;
            }

            AbilitiesTutorial tutorial = (AbilitiesTutorial)_remainingTutorials[AbilitiesTutorialKey];
            // Another tutorial is running, so the card is ignored rather than queued.
            if (CurrentTutorial != null && CurrentTutorial != tutorial)
            {
                return;
            }

            // The card is forwarded even while the abilities tutorial is already current, but it
            // is started only when OnCardPlayed returns true and nothing is running; if it is
            // already current, no restart happens.
            if (tutorial.OnCardPlayed(card, index) && CurrentTutorial == null)
            {
                AttemptToStartTutorial(AbilitiesTutorialKey);
            }
        }
        #endregion
    }
}
