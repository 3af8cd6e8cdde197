/*
 * Keeps the player's play statistics: counters it owns and persists, plus read-only properties
 * that fetch live values from RootController.Instance on every read. The constructor loads the
 * owned counters from a storage dictionary and counts one more session. Serialize writes those
 * counters back under the same keys, so both methods must change together. Play time carries
 * across pauses because OnApplicationPause folds elapsed time into the stored total.
 * ToStringStringDictionary flattens owned and live values into one string map, joining lists with
 * commas and nested counters with dotted keys.
 */
using System;
using System.Collections.Generic;
using MELROREN.Controller;
using UnityEngine;
using IXBERO.Storage;

namespace MELROREN.Model
{
	public class GameStats : IController
	{
		#region Keys

		/// <summary>
		/// Prefix for the flattened split-test entries in ToStringStringDictionary; the stored
		/// sub-dictionary itself uses SplitTestStatsKey.
		/// </summary>
		private const string SplitTestStatsPrefix = "splitTestChoice";

		private const string MinutesPlayedKey = "MinutesPlayed";
		private const string SlotCardPacksOpenedKey = "SlotCardPacksOpened";
		private const string FreeCardPacksOpenedKey = "FreeCardPacksOpened";
		private const string VictoryCardPacksOpenedKey = "VictoryCardPacksOpened";
		private const string CoinsSpentKey = "CoinsSpent";
		private const string DiamondsSpentKey = "DiamondsSpent";
		private const string SessionsKey = "Sessions";
		private const string SplitTestStatsKey = "SplitTestStats";

		private const string CardPacksUpspedKey = "CardPacksUpsped";
		private const string DiamondsSpentOnCardPacksUpspedKey = "DiamondsSpentOnCardPacksUpsped";
		private const string CardPacksBoughtKey = "CardPacksBought";
		private const string TimesDiamondsConvertedKey = "TimesDiamondsConverted";

		/// <summary>
		/// The keys from here to the end of the region are used only in ToStringStringDictionary,
		/// because these values come from other controllers and are never stored by this class.
		/// </summary>
		private const string BattlesWonKey = "BattlesWon";
		private const string BattlesLostKey = "BattlesLost";
		private const string ActiveBattleDeckKey = "BattleDeck";
		private const string TrophiesKey = "Trophies";
		private const string LevelKey = "Level";
		private const string CoinsKey = "Coins";
		private const string DiamondsKey = "Diamonds";
		private const string TimesPlayedKey = "TimesPlayed";
		private const string VideosWatchedKey = "VideosWatched";

		private const string PvpBattlesWonKey = "PvpBattlesWon";
		private const string PvpBattlesLostKey = "PvpBattlesLost";

		private const string TournamentTrophiesKey = "TournamentTrophies";

		#endregion

		/// <summary>
		/// Play time up to the last pause or load. The live total adds time since
		/// _timeAtInitialization only while running is true.
		/// </summary>
		private double _minutesPlayed;
		private DateTime _timeAtInitialization;

		/// <summary>
		/// Counters keyed by pack type name, or by pack size for TimesDiamondsConverted.
		/// Deserialize assigns them during construction, before any Increase method can run.
		/// </summary>
		private Dictionary<string, int> CardPacksUpsped;
		private Dictionary<string, int> DiamondsSpentOnCardPacksUpsped;
		private Dictionary<string, int> CardPacksBought;
		private Dictionary<string, int> TimesDiamondsConverted;

		/// <summary>
		/// Starts true, so time counts from construction. OnApplicationPause flips it.
		/// </summary>
		private bool running = true;

		public GameStats (Dictionary<string, object> storage)
		{
			_timeAtInitialization = DateTime.UtcNow;

			// Deserialize must come before the increment; otherwise the loaded session count would
			// overwrite it.
			Deserialize(storage);
			Sessions++;
		}

		public double MinutesPlayed {
			get 
			{
				if (running) 
				{
					// Example: a stored 30.0 minutes and 90 seconds since the last start or resume
					// give 31.5.
					return _minutesPlayed + (float)(DateTime.UtcNow - _timeAtInitialization).TotalMinutes;
				}
				return _minutesPlayed;
			}
		}

		public int SlotCardPacksOpened {get;set;}

		public int FreeCardPacksOpened {get;set;}

		public int VictoryCardPacksOpened {get;set;}

		public long CoinsSpent {get;set;}

		public long DiamondsSpent {get;set;}

		public int Sessions {get;private set;}

		public long BattlesWon {
			get {
				return RootController.Instance.Player.BattlesWon;
			}
		}

		public long BattlesLost {
			get {
				return RootController.Instance.Player.BattlesLost;
			}
		}

		public long PvpBattlesWon {
			get {
				return RootController.Instance.Player.PvpBattlesWon;
			}
		}

		public long PvpBattlesLost {
			get {
				return RootController.Instance.Player.PvpBattlesLost;
			}
		}

		public long TournamentTrophies {
			get {
				MELROREN.GameSparks.Tournament currentTournament = RootController.Instance.GameSparksControllerGame.TournamentController.CurrentTournament;
				if (currentTournament != null && currentTournament.IsAvailable) {
					return currentTournament.Trophies;
				}
				// -1 means no current tournament is available. The value flows as-is into
				// ToStringStringDictionary and ToString.
				return -1;
			}
		}

		public List<PlayerCard> BattleDeck {
			get {
				return RootController.Instance.Player.ActiveBattleDeck;
			}
		}

		public long Trophies {
			get 
			{
				return RootController.Instance.Player.Trophies;
			}
		}

		public int Level {
			get 
			{
				return RootController.Instance.Player.Level;
			}
		}

		public long Coins {
			get 
			{
				return RootController.Instance.Player.Coins;
			}
		}

		public long Diamonds {
			get 
			{
				return RootController.Instance.Player.Diamonds;
			}
		}

		public int VideosWatchedCount {
			get {
				return RootController.Instance.VideoAdController.VideosWatchedCount;
			}
		}

		public Dictionary<int, KeyValuePair<int,int>> TimesPlayed {
			get {
				CampaignController campaign = RootController.Instance.CampaignController;
				var timesPlayed = new Dictionary<int, KeyValuePair<int, int>>();
				// Numbers checkpoints from 1 across all territories in order. With 3 checkpoints
				// in territory 0, the first checkpoint of territory 1 gets index 4.
				int checkpointIndex = 0;
				for (int t = 0; t < campaign.Territories.Count; ++t) {
					for (int c = 0; c < campaign.GetTerritory(t).Checkpoints.Count; ++c) {
						checkpointIndex++;
						int timesWon = campaign.GetCheckpoint(t, c).TimesWon;
						int timesLost = campaign.GetCheckpoint(t, c).TimesLost;
						// Leaves out checkpoints never played, so the dictionary has gaps in its
						// indices.
						if (timesWon + timesLost >= 1) {
							timesPlayed[checkpointIndex] = new KeyValuePair<int, int>(timesWon, timesLost);
						}
					}
				}
				return timesPlayed;
			}
		}

		public SplitTestStats SplitTestStats {
			get;
			private set;
		}

		public void IncreaseCardPacksUpsped(CardPacks.CardPackType type)
		{
			string key = type.ToString ();
			// On the first call for a type, the key is inserted with 1. Later calls add one. The
			// other Increase methods follow the same pattern.
			if( !CardPacksUpsped.ContainsKey(key) ) 
			{
				CardPacksUpsped.Add (key, 1);
				return;
			}

			CardPacksUpsped [key]++;
		}

		public void IncreaseDiamondsSpentOnCardPacksUpsped(CardPacks.CardPackType type, int diamonds)
		{
			string key = type.ToString ();
			if( !DiamondsSpentOnCardPacksUpsped.ContainsKey(key) ) 
			{
				DiamondsSpentOnCardPacksUpsped.Add (key, diamonds);
				return;
			}

			// Sums diamonds per pack type rather than counting calls.
			DiamondsSpentOnCardPacksUpsped [key] += diamonds;
		}

		public void IncreaseCardPacksBought(CardPacks.CardPackType type)
		{
			string key = type.ToString ();
			if( !CardPacksBought.ContainsKey(key) ) 
			{
				CardPacksBought.Add (key, 1);
				return;
			}

			CardPacksBought [key]++;
		}

		public void IncreaseTimesDiamondsConverted(int packsize)
		{
			// Keyed by the pack size as a decimal string, so converting packs of 100 twice gives
			// the entry "100" -> 2.
			string key = packsize.ToString ();
			if( !TimesDiamondsConverted.ContainsKey(key) ) 
			{
				TimesDiamondsConverted.Add (key, 1);
				return;
			}

			TimesDiamondsConverted [key]++;
		}

		public void Delete()
		{

		}

		private void Deserialize(Dictionary<string, object> storage) {
			// Each missing scalar field loads as 0.
			this._minutesPlayed				= StorageHelpers.DictionaryField.Get<double>(storage, 0, MinutesPlayedKey);
			SlotCardPacksOpened				= StorageHelpers.DictionaryField.Get<int>(storage, 0, SlotCardPacksOpenedKey);
			FreeCardPacksOpened				= StorageHelpers.DictionaryField.Get<int>(storage, 0, FreeCardPacksOpenedKey);
			VictoryCardPacksOpened			= StorageHelpers.DictionaryField.Get<int>(storage, 0, VictoryCardPacksOpenedKey);
			CoinsSpent						= StorageHelpers.DictionaryField.Get<long>(storage, 0, CoinsSpentKey);
			DiamondsSpent					= StorageHelpers.DictionaryField.Get<long>(storage, 0, DiamondsSpentKey);
			Sessions						= StorageHelpers.DictionaryField.Get<int>(storage, 0, SessionsKey);
			SplitTestStats					= new SplitTestStats(StorageHelpers.SubDictionary.GetOrCreate(storage, SplitTestStatsKey));

			// Each counter dictionary falls back to the new empty dictionary passed here.
			CardPacksUpsped					= StorageHelpers.SubDictionary.Get<int>(storage, new Dictionary<string, int>(), CardPacksUpspedKey);
			DiamondsSpentOnCardPacksUpsped	= StorageHelpers.SubDictionary.Get<int>(storage, new Dictionary<string, int>(), DiamondsSpentOnCardPacksUpspedKey);
			CardPacksBought					= StorageHelpers.SubDictionary.Get<int>(storage, new Dictionary<string, int>(), CardPacksBoughtKey);
			TimesDiamondsConverted			= StorageHelpers.SubDictionary.Get<int>(storage, new Dictionary<string, int>(), TimesDiamondsConvertedKey);
		}

		public Dictionary<string, object> Serialize() {
			Dictionary<string, object> storage = new Dictionary<string, object>();
			// Uses the MinutesPlayed property rather than the field, so time elapsed since the
			// last start is included while running.
			StorageHelpers.DictionaryField.Set<double>(storage, MinutesPlayedKey, this.MinutesPlayed);
			StorageHelpers.DictionaryField.Set<int>(storage, SlotCardPacksOpenedKey, this.SlotCardPacksOpened);
			StorageHelpers.DictionaryField.Set<int>(storage, FreeCardPacksOpenedKey, this.FreeCardPacksOpened);
			StorageHelpers.DictionaryField.Set<int>(storage, VictoryCardPacksOpenedKey, this.VictoryCardPacksOpened);
			StorageHelpers.DictionaryField.Set<long>(storage, CoinsSpentKey, CoinsSpent);
			StorageHelpers.DictionaryField.Set<long>(storage, DiamondsSpentKey, DiamondsSpent);
			StorageHelpers.DictionaryField.Set<int>(storage, SessionsKey, Sessions);
			// Split-test data is stored as its own nested dictionary under SplitTestStatsKey.
			StorageHelpers.DictionaryField.Set<Dictionary<string, object>>(storage, SplitTestStatsKey, SplitTestStats.Serialize());

			StorageHelpers.SubDictionary.Set<int>(storage, CardPacksUpspedKey, CardPacksUpsped);
			StorageHelpers.SubDictionary.Set<int>(storage, DiamondsSpentOnCardPacksUpspedKey, DiamondsSpentOnCardPacksUpsped);
			StorageHelpers.SubDictionary.Set<int>(storage, CardPacksBoughtKey, CardPacksBought);
			StorageHelpers.SubDictionary.Set<int>(storage, TimesDiamondsConvertedKey, TimesDiamondsConverted);

			return storage;
		}

		public void OnApplicationPause (bool pause)
		{
			if (pause) 
			{
				// Reads the property while running is still true, which captures the elapsed time
				// before counting stops.
				_minutesPlayed = MinutesPlayed;
			}
			else
			{
				// On resume, resets the start time so the time spent paused is not counted.
				_timeAtInitialization = DateTime.UtcNow;
			}
			running = !pause;
		}

		public Dictionary<string, string> ToStringStringDictionary() 
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// Play time is truncated to whole minutes here, unlike in Serialize.
			dictionary[MinutesPlayedKey] = ((int)this.MinutesPlayed).ToString();
			dictionary[SlotCardPacksOpenedKey] = this.SlotCardPacksOpened.ToString();
			dictionary[FreeCardPacksOpenedKey] = this.FreeCardPacksOpened.ToString();
			dictionary[VictoryCardPacksOpenedKey] = this.VictoryCardPacksOpened.ToString();
			dictionary[CoinsSpentKey] = this.CoinsSpent.ToString();
			dictionary[DiamondsSpentKey] = this.DiamondsSpent.ToString();
			dictionary[SessionsKey] = this.Sessions.ToString();
			dictionary[BattlesWonKey] = this.BattlesWon.ToString();
			dictionary[BattlesLostKey] = this.BattlesLost.ToString();
			// Starts as an empty string so the loop below can use Length to add a comma only
			// between entries.
			dictionary[ActiveBattleDeckKey] = string.Empty;
			dictionary[TrophiesKey] = this.Trophies.ToString();
			dictionary[LevelKey] = this.Level.ToString();
			dictionary[CoinsKey] = this.Coins.ToString();
			dictionary[DiamondsKey] = this.Diamonds.ToString();
			dictionary[TimesPlayedKey] = string.Empty;
			dictionary[VideosWatchedKey] = this.VideosWatchedCount.ToString();
			dictionary[PvpBattlesWonKey] = this.PvpBattlesWon.ToString();
			dictionary[PvpBattlesLostKey] = this.PvpBattlesLost.ToString();
			dictionary[TournamentTrophiesKey] = this.TournamentTrophies.ToString();
			
			foreach (PlayerCard card in this.BattleDeck) 
			{
				if (dictionary[ActiveBattleDeckKey].Length != 0) 
				{
					dictionary[ActiveBattleDeckKey] += ",";
				}
				// Each deck card becomes "name:level", joined with commas.
				dictionary[ActiveBattleDeckKey] += card.Name + ":" + card.Level.ToString();
			}

			foreach (KeyValuePair<int, KeyValuePair<int,int>> timesCheckpointPlayed in this.TimesPlayed) 
			{
				if (dictionary[TimesPlayedKey].Length != 0) 
				{
					dictionary[TimesPlayedKey] += ",";
				}
				// Each played checkpoint becomes "index:won:lost". Example: "4:2:1" means
				// checkpoint 4 was won twice and lost once.
				dictionary[TimesPlayedKey] += timesCheckpointPlayed.Key.ToString() + ":" 
					+ timesCheckpointPlayed.Value.Key.ToString() + ":"
					+ timesCheckpointPlayed.Value.Value.ToString();
			}

			foreach (KeyValuePair<string, string> pair in SplitTestStats.ToStringStringDictionary()) {
				// Nested entries are flattened as "prefix.key". With the pack-size example above,
				// this gives "TimesDiamondsConverted.100" -> "2".
				string key = string.Format ("{0}.{1}", SplitTestStatsPrefix, pair.Key);
				dictionary [key] = pair.Value;
			}

			foreach (KeyValuePair<string, int> pair in CardPacksUpsped) {
				string key = string.Format ("{0}.{1}", CardPacksUpspedKey, pair.Key);
				dictionary [key] = pair.Value.ToString ();
			}

			foreach (KeyValuePair<string, int> pair in DiamondsSpentOnCardPacksUpsped) {
				string key = string.Format ("{0}.{1}", DiamondsSpentOnCardPacksUpspedKey, pair.Key);
				dictionary [key] = pair.Value.ToString ();
			}

			foreach (KeyValuePair<string, int> pair in CardPacksBought) {
				string key = string.Format ("{0}.{1}", CardPacksBoughtKey, pair.Key);
				dictionary [key] = pair.Value.ToString ();
			}

			foreach (KeyValuePair<string, int> pair in TimesDiamondsConverted) {
				string key = string.Format ("{0}.{1}", TimesDiamondsConvertedKey, pair.Key);
				dictionary [key] = pair.Value.ToString ();
			}

			return dictionary;
		}

		public override string ToString ()
		{
			// BattleDeck, TimesPlayed and SplitTestStats appear here through their own ToString,
			// not through the joined formats used above.
			return string.Format ("[GameStats: MinutesPlayed={0}, SlotCardPacksOpened={1}, FreeCardPacksOpened={2}, VictoryCardPacksOpened={3}, CoinsSpent={4}, DiamondsSpent={5}, Sessions={6}, BattlesWon={7}, BattlesLost={8}, PvpBattlesWon={9}, PvpBattlesLost={10}, TournamentTrophies={11}, BattleDeck={12}, Trophies={13}, Level={14}, Coins={15}, Diamonds={16}, VideosWatchedCount={17}, TimesPlayed={18}, SplitTestStats={19}]", MinutesPlayed, SlotCardPacksOpened, FreeCardPacksOpened, VictoryCardPacksOpened, CoinsSpent, DiamondsSpent, Sessions, BattlesWon, BattlesLost, PvpBattlesWon, PvpBattlesLost, TournamentTrophies, BattleDeck, Trophies, Level, Coins, Diamonds, VideosWatchedCount, TimesPlayed, SplitTestStats);
		}
	}
}
