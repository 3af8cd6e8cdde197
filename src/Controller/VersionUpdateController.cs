using System;
using System.Collections.Generic;
using MELROREN.Properties;
using StorageHelpers;

namespace MELROREN.Controller
{
    /// <summary>
    /// Knows which version runs and which one the game data names as the newest, and whether a
    /// player who played before the leaderboards came is still owed the transition gift.
    /// </summary>
    public class VersionUpdateController : IController
    {
        /// <summary>
        /// The running version, the one GameLockController checks.
        /// </summary>
        public const string CurrentVersion = "1.3.9";

        private const string LastRunVersionKey = "LastRunVersion";
        private const string LeaderboardTransitionGiftDueKey = "LeaderboardTransitionGiftDue";

        private bool _leaderboardTransitionGiftDue;

        /// <summary>
        /// A saved game without a recorded version was played before the leaderboards, so its
        /// player is owed the gift once.
        /// </summary>
        public VersionUpdateController(Dictionary<string, object> storage, bool hasSavedGame)
        {
            bool versionRecorded = storage.ContainsKey(LastRunVersionKey);
            _leaderboardTransitionGiftDue = DictionaryField.Get(storage, !versionRecorded && hasSavedGame, LeaderboardTransitionGiftDueKey);
        }

        /// <summary>
        /// True when the game data names a newer version than the running one.
        /// </summary>
        public bool UpdateAvailable
        {
            get
            {
                string newestVersion = new GameProperties().GetOptionalProperty("newestVersion", CurrentVersion);
                Version newest, current;
                return Version.TryParse(newestVersion, out newest) && Version.TryParse(CurrentVersion, out current) && newest > current;
            }
        }

        public bool ShouldGiveLeaderboardTransitionGift
        {
            get { return _leaderboardTransitionGiftDue; }
        }

        public void SetGaveLeaderboardTransitionGift()
        {
            _leaderboardTransitionGiftDue = false;
        }

        public void Delete() { }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, LastRunVersionKey, CurrentVersion);
            DictionaryField.Set(storage, LeaderboardTransitionGiftDueKey, _leaderboardTransitionGiftDue);
            return storage;
        }
    }
}
