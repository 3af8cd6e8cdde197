/*
 * Keeps one checkpoint's saved record and turns battle results into territory progress. The owning
 * territory is looked up by TerritoryIndex through RootController's CampaignController each time
 * it is needed, so IsBossCheckpoint and BattleEnded require that controller to be ready. Serialize
 * writes every field under the key constants, and Deserialize reads them back, passing 0 or false
 * as the default value. Deserialize also drops the cached Properties so that they are rebuilt from
 * the newly loaded indexes.
 */
using System.Collections.Generic;
using MELROREN.Controller;
using MELROREN.Properties;
using StorageHelpers;

namespace MELROREN.Model
{
    /// <summary>
    /// Saved state of one campaign checkpoint: where it stands in the campaign, how often it was
    /// won and lost, and whether it holds a goody.
    /// </summary>
    public class CheckpointData : IDictionaryStored
    {
        /// <summary>
        /// These strings are the stored keys. Renaming one makes existing saved data load that
        /// field with its default from Deserialize.
        /// </summary>
        const string TerritoryIndexKey = "TerritoryIndex";
        const string CheckpointIndexKey = "CheckpointIndex";
        const string GlobalCheckpointIndexKey = "GlobalCheckpointIndex";
        const string TimesWonKey = "TimesWon";
        const string TimesLostKey = "TimesLost";
        const string HasGoodyKey = "HasGoody";

        /// <summary>
        /// Cache for Properties. Null means it is built again from TerritoryIndex and
        /// CheckpointIndex on the next read.
        /// </summary>
        private CheckpointProperties _properties;

        /// <summary>
        /// Leaves both indexes and both counters at 0 and HasGoody false until Deserialize fills
        /// them.
        /// </summary>
        public CheckpointData()
        {
        }

        public CheckpointData(int territoryIndex, int checkpointIndex, int globalCheckpointIndex)
        {
            TerritoryIndex = territoryIndex;
            CheckpointIndex = checkpointIndex;
            GlobalCheckpointIndex = globalCheckpointIndex;
        }

        public int TerritoryIndex { get; private set; }

        public int CheckpointIndex { get; private set; }

        /// <summary>
        /// The checkpoint's index counted over all territories.
        /// </summary>
        public int GlobalCheckpointIndex { get; private set; }

        /// <summary>
        /// One-based form of the index: TerritoryIndex 0 gives TerritoryNumber 1, and
        /// CheckpointNumber works the same way.
        /// </summary>
        public int TerritoryNumber
        {
            get { return TerritoryIndex + 1; }
        }

        public int CheckpointNumber
        {
            get { return CheckpointIndex + 1; }
        }

        public CheckpointProperties Properties
        {
            get
            {
                // Built on first read and then reused; Deserialize clears it, so indexes loaded
                // later take effect.
                if (_properties == null)
                {
                    _properties = new CheckpointProperties(TerritoryIndex, CheckpointIndex);
                }
                return _properties;
            }
        }

        public int TimesWon { get; private set; }

        public int TimesLost { get; private set; }

        public bool HasGoody { get; private set; }

        /// <summary>
        /// Setting it again while a goody is held changes nothing, so a checkpoint holds at most
        /// one goody.
        /// </summary>
        public void EnableGoody()
        {
            HasGoody = true;
        }

        /// <summary>
        /// Takes the goody away; true when there was one.
        /// </summary>
        public bool ClaimGoody()
        {
            // Reading before clearing makes a second call return false, so a goody is handed out
            // only once.
            bool hadGoody = HasGoody;
            HasGoody = false;
            return hadGoody;
        }

        /// <summary>
        /// The last checkpoint of a territory is its boss.
        /// </summary>
        public bool IsBossCheckpoint()
        {
            // Example: a territory with 5 checkpoints has its boss at index 4. An empty checkpoint
            // list gives -1, so then no checkpoint counts as the boss.
            return CheckpointIndex == GetTerritory().Checkpoints.Count - 1;
        }

        public TerritoryData GetTerritory()
        {
            // Not cached: each call asks the campaign controller again, which needs
            // RootController.Instance and its CampaignController to be set.
            return RootController.Instance.CampaignController.GetTerritory(TerritoryIndex);
        }

        /// <summary>
        /// Counts the result; winning the territory's current checkpoint moves its progress on.
        /// </summary>
        public void BattleEnded(bool won)
        {
            // A loss is only counted; it never touches the territory's progress.
            if (!won)
            {
                TimesLost++;
                return;
            }

            // The win is counted even when the progress check below does nothing.
            TimesWon++;
            TerritoryData territory = GetTerritory();
            // Only a win at the checkpoint the territory is currently at moves it on. Example:
            // with CurrentCheckpoint 2, winning this checkpoint at index 1 again adds to TimesWon
            // but leaves progress unchanged.
            if (territory.CurrentCheckpoint == CheckpointIndex)
            {
                territory.IncreaseProgress();
            }
        }

        #region IDictionaryStored implementation

        public void Deserialize(Dictionary<string, object> storage)
        {
            TerritoryIndex = DictionaryField.Get(storage, 0, TerritoryIndexKey);
            CheckpointIndex = DictionaryField.Get(storage, 0, CheckpointIndexKey);
            GlobalCheckpointIndex = DictionaryField.Get(storage, 0, GlobalCheckpointIndexKey);
            TimesWon = DictionaryField.Get(storage, 0, TimesWonKey);
            TimesLost = DictionaryField.Get(storage, 0, TimesLostKey);
            HasGoody = DictionaryField.Get(storage, false, HasGoodyKey);
            // The cached properties may belong to the previous indexes, so they are discarded.
            _properties = null;
        }

        public Dictionary<string, object> Serialize()
        {
            // A new dictionary on each call. Properties is not stored because it can always be
            // rebuilt from the two indexes.
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, TerritoryIndexKey, TerritoryIndex);
            DictionaryField.Set(storage, CheckpointIndexKey, CheckpointIndex);
            DictionaryField.Set(storage, GlobalCheckpointIndexKey, GlobalCheckpointIndex);
            DictionaryField.Set(storage, TimesWonKey, TimesWon);
            DictionaryField.Set(storage, TimesLostKey, TimesLost);
            DictionaryField.Set(storage, HasGoodyKey, HasGoody);
            return storage;
        }

        #endregion IDictionaryStored implementation
    }
}
