namespace MELROREN.Track
{
	/// <summary>
	/// The game's analytics events. "{0}", "{1}" in an action or label are filled by the arguments
	/// given to Tracking.TrackEvent, or by EventBuilder.FormatAction/FormatLabel.
	/// </summary>
	public static class EventIDs
	{
		// Player: level.
		public static readonly EventID Levelup = new EventID("Player", "Levelup", "{0}");

		// Campaign battles: global checkpoint index.
		public static readonly EventID ArenaVictory = new EventID("Arena", "Victory", "{0}");
		public static readonly EventID ArenaDefeat = new EventID("Arena", "Defeat", "{0}");
		public static readonly EventID ArenaGiveUp = new EventID("Arena", "GiveUp", "{0}");
		public static readonly EventID ArenaRestart = new EventID("Arena", "Restart", "{0}");

		public static readonly EventID PvpVictory = new EventID("Pvp", "Victory");
		public static readonly EventID PvpDefeat = new EventID("Pvp", "Defeat");

		// Card name, then its new level.
		public static readonly EventID CardLevelup = new EventID("Card", "Levelup", "{0}_{1}");

		// Card packs: pack key where a label has a placeholder; PackUpspeed's action takes the
		// pack type.
		public static readonly EventID CardpackSlot = new EventID("Cardpack", "Slot", "{0}");
		public static readonly EventID CardpackUpspeed = new EventID("Cardpack", "Upspeed", "{0}");
		public static readonly EventID CardpackOpenedFree = new EventID("Cardpack", "OpenedFree");
		public static readonly EventID CardpackOpenedVictories = new EventID("Cardpack", "OpenedVictories");
		public static readonly EventID PackUpspeed = new EventID("Cardpack", "UpspeedBoost_{0}");

		// Shop: the value is the price paid; the label names what was bought.
		public static readonly EventID CardpackPurchase = new EventID("Shop", "CardpackPurchase", "{0}");
		public static readonly EventID CoinsPurchase = new EventID("Shop", "CoinsPurchase", "{0}");
		public static readonly EventID CardPurchase = new EventID("Shop", "CardPurchase", "{0}");
		// Action: rarity and amount ("common_5"); label: card name.
		public static readonly EventID CardPurchaseByRarity = new EventID("Shop", "Card_{0}", "{0}");
		// Label: diamonds bought.
		public static readonly EventID DiamondsIapPurchased = new EventID("Shop", "DiamondsIapPurchased", "{0}");

		// Feed: action takes the card's rarity, label its name.
		public static readonly EventID FeedCardRequested = new EventID("Feed", "CardRequested_{0}", "{0}");
		public static readonly EventID FeedCardDonated = new EventID("Feed", "CardDonated_{0}", "{0}");

		// Tournament battle rewards: the value is the amount; a label takes the pack type or the
		// card rarity.
		public static readonly EventID TournamentBattleCardPackReward = new EventID("Tournament", "BattleReward_CardPack", "{0}");
		public static readonly EventID TournamentBattleCardReward = new EventID("Tournament", "BattleReward_Card", "{0}");
		public static readonly EventID TournamentBattleCoinReward = new EventID("Tournament", "BattleReward_Coins");
		public static readonly EventID TournamentBattleDiamondReward = new EventID("Tournament", "BattleReward_Diamonds");
		public static readonly EventID TournamentBattleUnknownReward = new EventID("Tournament", "BattleReward_Unknown");

		public static readonly EventID TutorialBattleStarted_01 = new EventID("Tutorial", "BattleStarted", "01");
		public static readonly EventID TutorialBattleStarted_02 = new EventID("Tutorial", "BattleStarted", "02");
		public static readonly EventID TutorialBattleStarted_03 = new EventID("Tutorial", "BattleStarted", "03");
		public static readonly EventID TutorialBattleRealtime = new EventID("Tutorial", "BattleRealtime");
		public static readonly EventID TutorialBattleCardpack = new EventID("Tutorial", "BattleCardpack");
		public static readonly EventID TutorialWorldmapStart = new EventID("Tutorial", "WorldmapStart");
		public static readonly EventID TutorialUpgradeStart = new EventID("Tutorial", "UpgradeStart");
		public static readonly EventID TutorialUpgradeDone = new EventID("Tutorial", "UpgradeDone");
		public static readonly EventID TutorialLevelupStoreSale = new EventID("Tutorial", "LevelupStoreSale");
	}
}
