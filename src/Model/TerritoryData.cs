/*
 * Holds one campaign territory's state: its ordered checkpoints, whether it is unlocked, the
 * current checkpoint and the highest one reached, saved into a string-keyed dictionary. Create
 * builds a new locked territory whose checkpoints carry both their index within the territory and
 * their index across the whole campaign. IncreaseProgress moves the current checkpoint forward.
 * After the last checkpoint it wraps back to the first, unlocks the next territory in the campaign
 * controller's list and enables a goody on one checkpoint.
 */
using System.Collections.Generic;
using MELROREN.Controller;
using MELROREN.Properties;
using StorageHelpers;
using UnityEngine;

namespace MELROREN.Model
{
    public class TerritoryData : IDictionaryStored
    {
        const string IsUnlockedKey = "IsUnlocked";
        const string CheckpointsKey = "Checkpoints";
        const string CurrentCheckpointKey = "CurrentCheckpoint";
        const string HighestCompletedCheckpointKey = "HighestCompletedCheckpoint";

        /// <summary>
        /// Set to the dictionary passed to Deserialize, or to a new one in the checkpoint-list
        /// constructor. Serialize writes into this same dictionary and returns it, so keys this
        /// class does not own are kept.
        /// </summary>
        private Dictionary<string, object> _storage;

        public TerritoryData()
        {
        }

        public TerritoryData(List<CheckpointData> points, bool unlocked = false)
        {
            _storage = new Dictionary<string, object>();
            Checkpoints = points;
            IsUnlocked = unlocked;
            CurrentCheckpoint = 0; // HARDCODED
            HighestCurrentCheckpoint = 0; // HARDCODED
        }

        public TerritoryData(Dictionary<string, object> storage)
        {
            Deserialize(storage);
        }

        /// <summary>
        /// Taken from the first checkpoint, so a territory with no checkpoints gives -1.
        /// </summary>
        public int Index
        {
            get
            {
                if (Checkpoints.Count == 0)
                {
                    return -1;
                }

                return Checkpoints[0].TerritoryIndex;
            }
        }

        public int Number
        {
            get
            {
                return Checkpoints[0].Properties.TerritoryNumber;
            }
        }

        public bool IsUnlocked { get; private set; }

        public int CurrentCheckpoint { get; private set; }

        /// <summary>
        /// Saved under the HighestCompletedCheckpoint key.
        /// </summary>
        public int HighestCurrentCheckpoint { get; private set; }

        public CheckpointData CurrentCheckpointData {
            get
            {
                return Checkpoints[CurrentCheckpoint];
            }
        }

        public List<CheckpointData> Checkpoints { get; private set; }

        #region IDictionaryStored implementation

        public void Deserialize(Dictionary<string, object> storage)
        {
            _storage = storage;

            IsUnlocked = DictionaryField.Get(storage, false, IsUnlockedKey);
            Checkpoints = SubListDictionary<CheckpointData>.FromStorage(storage, CheckpointsKey);
            CurrentCheckpoint = DictionaryField.Get(storage, 0, CurrentCheckpointKey);
            HighestCurrentCheckpoint = DictionaryField.Get(storage, 0, HighestCompletedCheckpointKey);
        }

        public Dictionary<string, object> Serialize()
        {
            DictionaryField.Set(_storage, IsUnlockedKey, IsUnlocked);
            DictionaryField.Set(_storage, CheckpointsKey, SubListDictionary<CheckpointData>.ToStorage(Checkpoints));
            DictionaryField.Set(_storage, CurrentCheckpointKey, CurrentCheckpoint);
            DictionaryField.Set(_storage, HighestCompletedCheckpointKey, HighestCurrentCheckpoint);

            return _storage;
        }

        #endregion IDictionaryStored implementation

        public void Unlock()
        {
            // Only the first unlock resets the current checkpoint; unlocking again keeps the
            // player's place.
            if (!IsUnlocked)
            {
                IsUnlocked = true;
                CurrentCheckpoint = 0; // HARDCODED
            }
        }

        public CheckpointData GetCheckpoint(int index)
        {
            // Only an index past the end is caught here; it is logged and answered with null.
            if (index >= Checkpoints.Count)
            {
                Debug.LogErrorFormat("{0} is not a valid checkpoint index.", index);
                return null;
            }

            return Checkpoints[index];
        }

        public void IncreaseProgress()
        {
            int checkpointCount = Checkpoints.Count;
            CampaignController campaignController = RootController.Instance.CampaignController;

            // Notify listeners of the progress increase before doing anything else.
            campaignController.NotifyProgressChanged(Number, CurrentCheckpoint + 1);
            // True on the last checkpoint: with 3 checkpoints, CurrentCheckpoint 2 wraps to 0
            // instead of becoming 3.
            if (CurrentCheckpoint >= checkpointCount - 1)
            {
                var territories = campaignController.Territories;
                // The next territory is found by position Index + 1 in the campaign's list; after
                // the last territory nothing is unlocked.
                if (Index + 1 < territories.Count)
                {
                    TerritoryData nextTerritory = territories[Index + 1];
                    nextTerritory.Unlock();
                }

                // HighestCurrentCheckpoint is not changed when wrapping.
                CurrentCheckpoint = 0;
                // Enable a goody in this territory: usually last 25-50 percent of checkpoints
                if (checkpointCount != 0)
                {
                    var goodyMinIndex = Mathf.Clamp(Mathf.FloorToInt(0.50f * checkpointCount), 0, checkpointCount - 1);
                    var goodyMaxIndex = Mathf.Clamp(Mathf.FloorToInt(0.75f * checkpointCount), 0, checkpointCount - 1);
                    // Random.Range with ints excludes its maximum, hence the + 1. With 8
                    // checkpoints the bounds are 4 and 6, so the goody lands on index 4, 5 or 6;
                    // with 1 checkpoint both bounds clamp to 0.
                    var index = Random.Range(goodyMinIndex, goodyMaxIndex + 1);
                    Checkpoints[index].EnableGoody();
                }
            }
            else
            {
                CurrentCheckpoint++;
                
                if (CurrentCheckpoint > HighestCurrentCheckpoint)
                {
                    HighestCurrentCheckpoint = CurrentCheckpoint;
                }
            }
        }

        public static TerritoryData Create(CampaignProperties campaignProperties, int territoryIndex)
        {
            List<CheckpointData> checkpoints = new List<CheckpointData>();
            int territoryCheckpointOffset = 0;
            // Sums the checkpoint counts of earlier territories to get this territory's first
            // campaign-wide index. Counts of 5, 4 and 6 give offset 9 for territory 2, whose
            // checkpoints get global indices 9 to 14.
            for (int i = 0; i < territoryIndex; ++i)
            {
                territoryCheckpointOffset += campaignProperties.GetCheckpointCountInTerritory(i);
            }

            for (int i = 0; i < campaignProperties.GetCheckpointCountInTerritory(territoryIndex); ++i)
            {
                checkpoints.Add(new CheckpointData(territoryIndex, i, territoryCheckpointOffset + i));
            }

            // Uses the constructor's default, so a new territory starts locked at checkpoint 0.
            return new TerritoryData(checkpoints);
        }
    }
}
