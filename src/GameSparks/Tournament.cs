using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks;
using MELROREN.Properties;
using MELROREN.ExtensionMethods;

namespace MELROREN.GameSparks
{
    /// <summary>
    /// Stores GameSparks tournament configuration along with player data.
    /// </summary>
    public class Tournament : StorageHelpers.IDictionaryStored
    {
        private const string EnteredJsonKey = "Entered";
        private const string TrophiesJsonKey = "Trophies";
        private const string LeagueJsonKey = "League";
        private const string LeaguesJsonKey = "Leagues";
        private const string EntryCostCoinsJsonKey = "EntryCostCoins";
        private const string TournamentAvailableJsonKey = "TournamentAvailable";
        private const string EndTimeJsonKey = "EndTimeUtc";

        private const string KeyIsAvailable = "IsAvailable";
        private const string KeyEntered = "Entered";
        private const string KeyTrophies = "Trophies";
        private const string KeyEntryCostCoins = "EntryCostCoins";
        private const string KeyEndTime = "EndTime";
        private const string KeyLeague = "CurrentLeague";
        private const string KeyLeagues = "Leagues";

        /// <summary>
        /// Initializes a new instance of the <see cref="MELROREN.GameSparks.Tournament"/> class.
        /// </summary>
        /// <param name="scriptData">Script data.</param>
        public Tournament(GSData scriptData)
        {
            // A null payload throws. A payload that only lacks fields is logged and filled with
            // defaults.
            if (scriptData == null)
            {
                throw new ArgumentException("Received 'null'.", "scriptData");
            }

            var available = scriptData.GetBoolean(TournamentAvailableJsonKey);
            var entered = scriptData.GetBoolean(EnteredJsonKey);
            var endTime = scriptData.GetLong(EndTimeJsonKey);
            var entryCostCoins = scriptData.GetInt(EntryCostCoinsJsonKey);
            var leaguesGSDataList = scriptData.GetGSDataList(LeaguesJsonKey);
            var trophies = scriptData.GetLong(TrophiesJsonKey);
            var currentLeague = scriptData.GetInt(LeagueJsonKey);

            // Field list validation and warnings.
            if (leaguesGSDataList == null) {
                // Treating an absent league list as empty lets the mapping and sorting below run
                // without null checks.
                leaguesGSDataList = new List<GSData>();
            }

            if (!available.HasValue)
            {
                UnityEngine.Debug.LogErrorFormat("Missing field {1} while parsing {0}.\nJSON:\n{2}", typeof(Tournament), TournamentAvailableJsonKey, scriptData.JSON);
            }
            else if (available.Value)
            {
                // Tournament is available. These fields must be present.
                if (!entered.HasValue
                    || !endTime.HasValue
                    || !entryCostCoins.HasValue
                    || leaguesGSDataList.Count == 0)
                {
                    UnityEngine.Debug.LogErrorFormat(
                        "Missing field {1}, {2}, {3} and/or {4} while parsing {0}.\nJSON:\n{5}",
                        typeof(Tournament),
                        EnteredJsonKey,
                        EndTimeJsonKey,
                        EntryCostCoinsJsonKey,
                        LeaguesJsonKey,
                        scriptData.JSON
                    );
                }

                // Player entered the tournament. These fields must be present,
                // since scriptData would include the reward data.
                // Actual rewards will be fetched after the battle is over.
                if (entered == true)
                {
                    if (!trophies.HasValue
                        || !currentLeague.HasValue)
                    {
                        UnityEngine.Debug.LogErrorFormat(
                            "Missing fields {1} and/or {2} while parsing {0}.\nJSON:\n{3}",
                            typeof(Tournament),
                            TrophiesJsonKey,
                            LeagueJsonKey,
                            scriptData.JSON
                        );
                    }
                }
            }

            // A missing end time becomes 0 milliseconds, which is Epoch itself, so Expired reports
            // true.
            var endTimeMilliseconds = endTime ?? 0L;
            var trophyCount = trophies ?? 0L;
            var leagueNum = currentLeague ?? 0;
            var sortedLeagues = leaguesGSDataList.MapIf(
                (GSData data) => new League(data),                                      // selector
                (GSData data) => data != null                                           // filter
            );
            // Leagues are sorted by ascending MinimumTrophies. The subtraction comparer is fine
            // for typical trophy counts but would overflow for values near the int limits.
            sortedLeagues.Sort((League lhs, League rhs) => lhs.MinimumTrophies - rhs.MinimumTrophies);

            for (int i = 0, n = sortedLeagues.Count; i < n; ++i) {
                sortedLeagues[i].SetIndex(i);
            }

            // Each absent field falls back to false or 0, so an incomplete payload still yields a
            // usable object.
            IsAvailable = (available != null) ? available.Value : false;
            Entered = (entered != null) ? entered.Value : false;
            // The end time arrives as milliseconds since GameSparksControllerBase.Epoch.
            EndTime = GameSparksControllerBase.Epoch.AddMilliseconds(endTimeMilliseconds);
            EntryCostCoins = (entryCostCoins != null) ? entryCostCoins.Value : 0;
            Trophies = trophyCount;
            League = leagueNum;
            Leagues = sortedLeagues;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tournament"/> class.
        /// Use when deserializing this model from storage.
        /// </summary>
        public Tournament()
        {

        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="MELROREN.GameSparks.Tournament"/> is available.
        /// </summary>
        /// <value><c>true</c> if is available; otherwise, <c>false</c>.</value>
        public bool IsAvailable { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this local player has entered the <see cref="MELROREN.GameSparks.Tournament"/>.
        /// </summary>
        /// <value><c>true</c> if entered; otherwise, <c>false</c>.</value>
        public bool Entered { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="MELROREN.GameSparks.Tournament"/> is expired based on UTC time.
        /// </summary>
        /// <value><c>true</c> if expired; otherwise, <c>false</c>.</value>
        public bool Expired
        {
            // This compares against UtcNow, so EndTime must be UTC. A local-time EndTime would
            // shift expiry by the time-zone offset.
            get { return (EndTime - DateTime.UtcNow).CompareTo(TimeSpan.Zero) <= 0; }
        }

        /// <summary>
        /// Gets the local player's trophy count in this <see cref="MELROREN.GameSparks.Tournament"/>.
        /// </summary>
        /// <value>The trophies.</value>
        public long Trophies { get; private set; }

        /// <summary>
        /// Gets the coin cost for entry into this <see cref="MELROREN.GameSparks.Tournament"/>.
        /// </summary>
        /// <value>The entry cost coins.</value>
        public int EntryCostCoins { get; private set; }

        /// <summary>
        /// Gets the time this <see cref="MELROREN.GameSparks.Tournament"/> ends in UTC.
        /// </summary>
        /// <value>The end time.</value>
        public DateTime EndTime { get; private set; }

        /// <summary>
        /// Gets the local player's computed <see cref="MELROREN.GameSparks.League"/> from server. This
        /// value contains the associated trophy count per league and is stored solely for user feedback
        /// purposes only.
        /// </summary>
        /// <value>The league.</value>
        public int League { get; private set; }

        /// <summary>
        /// Gets the list of all <see cref="MELROREN.GameSparks.League"/>s configured on the server.
        /// </summary>
        /// <value>The leagues.</value>
        public List<League> Leagues { get; private set; }

        public void Deserialize(Dictionary<string, object> storage)
        {
            IsAvailable = StorageHelpers.DictionaryField.Get(storage, false, KeyIsAvailable);
            Entered = StorageHelpers.DictionaryField.Get(storage, false, KeyEntered);
            
            Trophies = StorageHelpers.DictionaryField.Get(storage, 0L, KeyTrophies);
            EntryCostCoins = StorageHelpers.DictionaryField.Get(storage, 0, KeyEntryCostCoins);

            // We're given a tick count representing absolute UTC time.
            // To read into the EndTime property, force them into
            // being UTC with the DateTimeKind.
            EndTime = new DateTime(StorageHelpers.DictionaryField.Get(storage, DateTime.MinValue.Ticks, KeyEndTime),
                                   DateTimeKind.Utc);
            
            League = StorageHelpers.DictionaryField.Get(storage, 0, KeyLeague);
            Leagues = StorageHelpers.SubListDictionary<League>.FromStorage(storage, KeyLeagues);
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();

            StorageHelpers.DictionaryField.Set(storage, KeyIsAvailable, IsAvailable);
            StorageHelpers.DictionaryField.Set(storage, KeyEntered, Entered);

            StorageHelpers.DictionaryField.Set(storage, KeyTrophies, Trophies);
            StorageHelpers.DictionaryField.Set(storage, KeyEntryCostCoins, EntryCostCoins);

            // Time of expiration is UTC, and will eventually return a string
            // formatted to absolute world time (UTC). Store them as ticks
            // to prevent first-write timezone discrepancies.
            StorageHelpers.DictionaryField.Set(storage, KeyEndTime, EndTime.Ticks);
            
            StorageHelpers.DictionaryField.Set(storage, KeyLeague, League);
            StorageHelpers.DictionaryField.Set(storage, KeyLeagues, StorageHelpers.SubListDictionary<League>.ToStorage(Leagues));

            return storage;
        }

        /// <summary>
        /// Display numbers count down as the index rises. With 4 leagues, index 0, which needs the
        /// fewest trophies, displays as 4, and index 3 displays as 1.
        /// </summary>
        public int DisplayLeagueNumber(int leagueIndex) {
            return Leagues.Count - leagueIndex;
        }

        public int DisplayLeagueNumber(League league) {
            return DisplayLeagueNumber(league.Index);
        }

        /// <summary>
        /// This is the display number minus one, so it runs from Leagues.Count - 1 for index 0 down
        /// to 0 for the last index.
        /// </summary>
        public int LeagueIconIndex(int leagueIndex) {
            return DisplayLeagueNumber(leagueIndex) - 1;
        }

        public int LeagueIconIndex(League league) {
            return LeagueIconIndex(league.Index);
        }

    }
}
