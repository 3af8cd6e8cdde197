/*
 * Builds every game controller once at start-up from one saved-game dictionary, which is read from
 * local storage unless a pending cloud save takes its place, and hands each stored controller its
 * own entry by key. Controllers are made in a fixed order and reach each other through the static
 * Instance, so a constructor can count only on the controllers made before it. SaveAll and
 * GetPlayerStorageString both go through SerializeGame, which asks each stored controller for its
 * current state and writes it back into that same dictionary. Delete lets every controller
 * unsubscribe and then clears Instance.
 */
using System;
using System.Collections.Generic;
using IXBERO.Storage;
using MELROREN.CardPacks;
using MELROREN.GameSparks;
using MELROREN.IAP;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.Tutorial;
using MELROREN.Utilities;
using StorageHelpers;

namespace MELROREN.Controller
{
    /// <summary>
    /// Holds the game's controllers. Instance is set before any controller is made, since their
    /// constructors reach the others through it. Each stored controller has its own part of the
    /// game's storage, which SaveAll writes and the next start reads back.
    /// </summary>
    public class RootController
    {
        /// <summary>
        /// Each key names the entry a controller is built from and, for most of them, the entry
        /// SerializeGame writes back; a saved game keeps its data under the old key if one is
        /// renamed, so the controller would start from a new entry.
        /// </summary>
        private const string GamePreferencesKey = "GamePreferences";
        private const string VersionUpdateKey = "VersionUpdate";
        private const string GameLockKey = "GameLock";
        private const string RateGameKey = "RateGame";
        private const string PlayerKey = "Player";
        private const string CampaignKey = "Campaign";
        private const string GameStatsKey = "GameStats";
        private const string CardPacksKey = "CardPacks";
        private const string ShopKey = "Shop";
        private const string CardPackDiscountsKey = "CardPackDiscounts";
        private const string GameSparksGameKey = "GameSparksGame";
        private const string VideoAdKey = "VideoAd";
        private const string TutorialKey = "Tutorial";

        /// <summary>
        /// The whole saved game, one entry per key; SerializeGame updates and returns this same
        /// dictionary, so entries it does not overwrite keep whatever was loaded or put in them
        /// since.
        /// </summary>
        private readonly Dictionary<string, object> _gameStorage;
        /// <summary>
        /// Never passed to Storage, so its contents are gone on the next start; GetSessionStorage
        /// hands out this dictionary itself, not a copy.
        /// </summary>
        private readonly Dictionary<string, object> _sessionStorage = new Dictionary<string, object>();

        private RootController()
        {
            // Set before any property is filled, so a controller constructor that reads Instance
            // finds the controllers made above it assigned and those below it still null.
            Instance = this;

            // A cloud save the player chose before the restart replaces the saved game.
            _gameStorage = MELRORENGameSparksCloudSaveController.HasCloudStorageOverride
                ? MELRORENGameSparksCloudSaveController.ConsumeCloudStorageOverride()
                : Storage.Load(StorageLifecycle.Game);
            // Taken before any GetOrCreate call can add entries; a first start with nothing loaded
            // gives Count 0, and only VersionUpdateController is told the result.
            bool hasSavedGame = _gameStorage.Count > 0;

            // The order below matters: moving a line up can leave a property it reads through
            // Instance still null.
            PropertiesManager = new PropertiesManager();
            GamePreferences = new GamePreferences(SubDictionary.GetOrCreate(_gameStorage, GamePreferencesKey));
            VersionUpdateController = new VersionUpdateController(SubDictionary.GetOrCreate(_gameStorage, VersionUpdateKey), hasSavedGame);
            GameLockController = new GameLockController(SubDictionary.GetOrCreate(_gameStorage, GameLockKey));
            RateGameController = new RateGameController(SubDictionary.GetOrCreate(_gameStorage, RateGameKey));
            GameSparksControllerForever = new GameSparksControllerForever();
            WebController = new WebController();
            MultiplayerController = new MultiplayerOpponentsController();
            VideoAdController = new VideoAdController(SubDictionary.GetOrCreate(_gameStorage, VideoAdKey));
            GameSparksControllerGame = new GameSparksControllerGame(SubDictionary.GetOrCreate(_gameStorage, GameSparksGameKey));
            Player = new Player(SubDictionary.GetOrCreate(_gameStorage, PlayerKey));
            CampaignController = new CampaignController(SubDictionary.GetOrCreate(_gameStorage, CampaignKey));
            GameStats = new GameStats(SubDictionary.GetOrCreate(_gameStorage, GameStatsKey));
            CardPackController = new CardPackRootController(SubDictionary.GetOrCreate(_gameStorage, CardPacksKey));
            ShopController = new ShopController(SubDictionary.GetOrCreate(_gameStorage, ShopKey));
            CardPackDiscountController = new CardPackDiscountController(SubDictionary.GetOrCreate(_gameStorage, CardPackDiscountsKey));
            // The shop is initialized only after the discount controller exists, and before the
            // discount controller's Init, which is given the shop.
            ShopController.Init();
            CardPackDiscountController.Init(ShopController);
            TutorialController = new TutorialController(SubDictionary.GetOrCreate(_gameStorage, TutorialKey));
            TutorialController.Initialize();
            CardSpriteLoadingController = new CardSpriteLoadingController();

            // Raised only after every property is set, so handlers can use any controller through
            // Instance.
            EventTools.Fire(RootControllerInitialized);
        }

        /// <summary>
        /// Fired when a new RootController has made all its controllers.
        /// </summary>
        public static event Action RootControllerInitialized;

        /// <summary>
        /// Null before Create and after Delete; a second Create replaces it without calling Delete
        /// on the old controllers.
        /// </summary>
        public static RootController Instance { get; private set; }

        public IPropertiesManager PropertiesManager { get; private set; }

        public GamePreferences GamePreferences { get; private set; }

        public VersionUpdateController VersionUpdateController { get; private set; }

        public GameLockController GameLockController { get; private set; }

        public RateGameController RateGameController { get; private set; }

        public GameSparksControllerForever GameSparksControllerForever { get; private set; }

        public GameSparksControllerGame GameSparksControllerGame { get; private set; }

        public WebController WebController { get; private set; }

        public MultiplayerOpponentsController MultiplayerController { get; private set; }

        public VideoAdController VideoAdController { get; private set; }

        public Player Player { get; private set; }

        public CampaignController CampaignController { get; private set; }

        public GameStats GameStats { get; private set; }

        public CardPackRootController CardPackController { get; private set; }

        public ShopController ShopController { get; private set; }

        public CardPackDiscountController CardPackDiscountController { get; private set; }

        public CardSpriteLoadingController CardSpriteLoadingController { get; private set; }

        public TutorialController TutorialController { get; private set; }

        /// <summary>
        /// Makes the controllers from the saved game, or a new game when nothing is saved.
        /// </summary>
        public static RootController Create()
        {
            // Each call loads storage again and builds a complete new set of controllers.
            return new RootController();
        }

        /// <summary>
        /// Lets every controller go of what it subscribed to; Instance is null afterwards.
        /// </summary>
        public static void Delete()
        {
            // Delete without an instance does nothing, so calling it twice is harmless.
            if (Instance == null)
            {
                return;
            }

            // Goes through the same order as Controllers(), covering controllers without stored
            // state as well.
            foreach (IController controller in Instance.Controllers())
            {
                controller.Delete();
            }
            // Cleared only after every Delete has run, so a controller's Delete can still reach
            // the others through Instance.
            Instance = null;
        }

        /// <summary>
        /// Data kept only while the app runs.
        /// </summary>
        public Dictionary<string, object> GetSessionStorage()
        {
            return _sessionStorage;
        }

        /// <summary>
        /// Stores the freshly serialized state of every stored controller in one write.
        /// </summary>
        public void SaveAll()
        {
            Storage.Save(StorageLifecycle.Game, SerializeGame());
        }

        /// <summary>
        /// The saved game as text, as the cloud save keeps it.
        /// </summary>
        public string GetPlayerStorageString()
        {
            // Serializes as SaveAll does but returns text instead of writing it; _gameStorage is
            // updated in memory all the same.
            return Storage.DictToString(SerializeGame());
        }

        private Dictionary<string, object> SerializeGame()
        {
            // Each line replaces that key's entry with what the controller's Serialize returns, in
            // place of the entry it was built from.
            _gameStorage[VersionUpdateKey] = VersionUpdateController.Serialize();
            _gameStorage[GameLockKey] = GameLockController.Serialize();
            _gameStorage[RateGameKey] = RateGameController.Serialize();
            _gameStorage[VideoAdKey] = VideoAdController.Serialize();
            _gameStorage[GameSparksGameKey] = GameSparksControllerGame.Serialize();
            _gameStorage[PlayerKey] = Player.Serialize();
            _gameStorage[CampaignKey] = CampaignController.Serialize();
            _gameStorage[GameStatsKey] = GameStats.Serialize();
            _gameStorage[CardPacksKey] = CardPackController.Serialize();
            _gameStorage[ShopKey] = ShopController.Serialize();
            _gameStorage[CardPackDiscountsKey] = CardPackDiscountController.Serialize();
            _gameStorage[TutorialKey] = TutorialController.Serialize();
            return _gameStorage;
        }

        private IEnumerable<IController> Controllers()
        {
            // A new array on every call, listing every controller whether or not it has stored
            // state.
            return new IController[]
            {
                GamePreferences, VersionUpdateController, GameLockController, RateGameController,
                GameSparksControllerForever, GameSparksControllerGame, WebController, MultiplayerController, VideoAdController,
                Player, CampaignController, GameStats, CardPackController, ShopController, CardPackDiscountController,
                CardSpriteLoadingController, TutorialController
            };
        }
    }
}
