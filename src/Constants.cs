/*
 * Holds the game's shared settings: scene and view names, layer indexes and card sprite
 * rectangles, battle sizes and timings, card pack slots, deck count, ad and purchase settings,
 * fetch delay bounds, login length limits, a date format, links and a leaderboard code. Layers,
 * rectangles, the store id and the store link are static readonly because they come from runtime
 * calls; the rest are compile-time const.
 */
using MELROREN.CardPacks;
using UnityEngine;

namespace MELROREN
{	
    public class Constants
    {
        #region Scene names
        public const string SCENE_SPLASHSCREEN      = "SparklingSplashScreen";
        public const string SCENE_RESTART			= "Restart";
        public const string SCENE_FIRST				= "First";
        public const string SCENE_WORLDMAP			= "WorldMap";
		public const string SCENE_MAIN				= "Main";
        public const string SCENE_BATTLE			= "BattleView";
        public const string SCENE_LOCKED_GAME		= "LockedGameView";
		public const string SCENE_REWARDS			= "RewardsView";
        public const string SCENE_PVP               = "PvP";
        public const string SCENE_INTRO_VIDEO       = "IntroVideo";

        public const string VIEW_CARDPACKS			= "CardPackView";
		public const string VIEW_SHOP				= "ShopView";
		public const string VIEW_CAMPAIGN			= "CampaignView";
		public const string VIEW_ALDEFEN				= "ALDEFENView";
        public const string VIEW_PVP                = "PvpView";
        public const string VIEW_PVP_COMING_SOON    = "PvpComingSoonView";
        public const string VIEW_CARDCOLLECTION		= "CardCollectionView";
		public const string VIEW_CARDINFO			= "CardInfoView";
		public const string VIEW_CARDCOMPARE		= "CardCompareView";
		public const string VIEW_SOCIAL				= "SocialView";
		#endregion

		/// <summary>
		/// LayerMask.NameToLayer returns -1 when no layer has that name, so renaming a layer in the
		/// project settings leaves these values at -1.
		/// </summary>
		public static readonly int LayerDefault = LayerMask.NameToLayer("Default");
		public static readonly int LayerDraggedHandCard = LayerMask.NameToLayer("Dragged Hand Card");
		/// <summary>
		/// Pixel rectangles within the 512 by 512 card texture. The head covers x 0 to 175 and y
		/// 225 to 512, and the full sprite covers x 177 to 512, so the two do not overlap
		/// horizontally.
		/// </summary>
		public static readonly Rect CardSpriteRect = new UnityEngine.Rect(0,0,512,512);
		public static readonly Rect CardHeadSpriteRect = new UnityEngine.Rect(0,225,175,287);
		public static readonly Rect CardFullpriteRect = new UnityEngine.Rect(177,0,335,512);

		#region Property files
		public const string GameSparksPropertiesName = "gamesparks";
        public const string EdwinServerPropertiesName = "quanotro";
		#endregion

		#region Battle Constants
		public const int NumCardsPerDeck = 8;
		public const int PlayerHandSize = 4;
		public const int AiHandSize = 2;
		public const int TableDeckSize = 3;
		public const int BattleMaxEnergy = 10; 
		public const float EnergizeRegenerationFactor = 2;
		public const int TournamentCardRewardCount = 3;
		public const int TournamentCoinRewardCount = 1;
		public const int NewPlayerCardCount = 8;
		public const int NewPlayerCardUnlockTerritory = 1;
		public const float BattleCardDeathAnimationTimeInSeconds = 1.93f;
		public const float BattleStartTimerSeconds = 4f;
		#endregion

		#region Shader keywords and props
		public const string MatGrayscaleKeyword =	"GRAYSCALE";
		#endregion

		#region CardImages
		public const string CardImagesDirectory = "CardTextures/";
		public const string CardHeadSpriteName = "Head";
		public const string CardFullSpriteName = "Full";
		#endregion

        #region Notifications
        /// <summary>
        /// 3 * 60 seconds, which is three minutes.
        /// </summary>
        public const int MinNotificationWaitTimeSeconds = 3 * 60;
        #endregion

        #region Card Pack
        /// <summary>
        /// CardPackRootController treats a promise list of this length as full and hands out slot
        /// indexes 0 to 3.
        /// </summary>
        public const int CardPackSlots = 4;
        public const float CardPackDiscount = 0.5f;
        #endregion

        #region Deck
        /// <summary>
        /// Amount of decks that each player has
        /// </summary>
        public const int DeckCount = 3;
        #endregion

		#region Unity Ads
		public const string VUNGLE_ID_ANDROID = "YOUR_VUNGLE_APP_ID";
		public const string VUNGLE_ID_IOS = "YOUR_VUNGLE_APP_ID";
		#endregion

		#region In App Purchase
		public const float GET_IAP_LIST_MIN_DELAY = 1.00f;
		public const float GET_IAP_LIST_MAX_DELAY = 60.00f;
		#endregion



		#region Fetching properties
		public const float FetchPropertiesMinDelay = 1.00f;
		public const float FetchPropertiesMaxDelay = 300.00f;
		public const string PROPERTY_FLAG = "property.";
		#endregion



		#region Login
		public const int MinimalUsernameLength = 3;
		public const int MinimalPasswordLength = 5;
		#endregion

		#region GameLock

        /// <summary>
        /// A .NET custom format: H is the 24-hour hour with no leading zero, so nine in the morning
        /// prints as 9:mm rather than 09:mm.
        /// </summary>
        public const string GameLockDateTimeFormat = "dd/MM/yyyy H:mm";
		#endregion

		#region Published links
		public static readonly string StoreId = Assets.Scripts.MELROREN.AppData.StoreId;
		/// <summary>
		/// The store id is formatted into the link template once, when the class is first
		/// initialized.
		/// </summary>
		public static readonly string AppStoreURL = string.Format( "https://play.google.com/store/apps/details?id={0}", StoreId );
		public const string SendFeedbackURL = "mailto:betatest@cardstudio.example";
		public const string ObneVexWebURL = "https://www.cardstudio.example/";
		public const string ObneVexForumURL = "https://www.cardstudio.example/CALROFEN_forum_general";
		public const string ObneVexFacebookURL = "https://www.facebook.com/ExampleStudioGames/";
		public const string GameFacebookURL = "https://www.facebook.com/Example-Studio-Games-000000000000000/";
		public const string GameTwitterURL = "https://twitter.com/ExampleStudioGame/";
        public const string GameInstagramURL = "https://www.instagram.com/examplestudiogames/";
        public const string GameYoutubeURL = "https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID/";
		public const string ObneVexTOSURL = "https://www.cardstudio.example/terms-of-service/";
        public const string ObneVexCalrofenUpdateUrl = "https://www.cardstudio.example/calrofen_update";
		public const string ObneVexCalrofenStoreIndependendUrl = "https://www.cardstudio.example/games/card-games/deck-adventures-wild-arena/";

		#endregion
        #region Goody position
        public const float GoodyMinPosition = 0.5f;
        public const float GoodyMaxPosition = 0.75f;
        #endregion
        #region Leaderboards
        public const string GlobalScoreLeaderboardShortCode = "GlobalScoreLB";
        #endregion

        public const string IntroVideoPath = "intro_video.mp4";

        #region adcolony
        public const string AdColonyAppId = "YOUR_ADCOLONY_APP_ID";
        public const string AdColonyZoneId = "YOUR_ADCOLONY_ZONE_ID";
        #endregion

        public const float FeedRefreshMinDelaySeconds = 60;
    }
}
