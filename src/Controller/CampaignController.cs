/*
 * Holds the campaign's territories, loads and saves them through a storage dictionary, and answers
 * progress questions such as the highest unlocked territory or the highest won checkpoint. When
 * storage holds no territories, it builds them from CampaignProperties and unlocks the first one.
 * It does this in the constructor and again whenever new properties are set, so that it covers
 * properties arriving later. NotifyProgressChanged raises the progress event, which other
 * controllers listen to for marking save data as changed.
 */
using System;
using System.Collections.Generic;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.StorageHelpers;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN.Controller
{
    public class CampaignController : IController
    {
        private const string TerritoriesKey = "Territories";

        public CampaignController(Dictionary<string, object> storage)
        {
            Deserialize(storage);

            if (Territories.Count == 0)
            {
                InitCampaignData();
            }

            // This subscription stays active until Delete removes it.
            RootController.Instance.PropertiesManager.PropertiesSetEvent += OnPropertiesChanged;
        }

        public event Action<int, int> CampaignProgressChangedEvent;
        public List<TerritoryData> Territories { get; private set; }

        public TerritoryData GetTerritory(int territory)
        {
            // Indexes at or past the end are logged and return null instead of throwing.
            if (territory >= Territories.Count)
            {
                Debug.LogErrorFormat("{0} is not a valid territory index.", territory);
                return null;
            }

            return Territories[territory];
        }

        public CheckpointData GetCheckpoint(int territory, int checkpoint)
        {
            return GetTerritory(territory).GetCheckpoint(checkpoint);
        }

        public void Delete()
        {
            RootController.Instance.PropertiesManager.PropertiesSetEvent -= OnPropertiesChanged;
        }

        private void Deserialize(Dictionary<string, object> storage)
        {
            Territories = SubListDictionary<TerritoryData>.FromStorage(storage, TerritoriesKey);
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, TerritoriesKey, SubListDictionary<TerritoryData>.ToStorage(Territories));
            return storage;
        }

        /// <summary>
        /// Returns the last unlocked territory in list order, whether or not the earlier ones are
        /// unlocked, and null when none is unlocked.
        /// </summary>
        public TerritoryData GetHighestUnlockedTerritory()
        {
            int highestIndex = -1;
            for (int i = 0; i < Territories.Count; i++)
            {
                if (Territories[i].IsUnlocked)
                {
                    highestIndex = i;
                }
            }
            if (highestIndex < 0)
            {
                return null;
            }
            return Territories[highestIndex];
        }

        /// <summary>
        /// Scans territories and then checkpoints in order and keeps the last one won at least
        /// once, or null when nothing has been won.
        /// </summary>
        public CheckpointData GetHighestWonCheckpoint()
        {
            CheckpointData highestCheckpoint = null;
            for (int i = 0; i < Territories.Count; i++)
            {
                List<CheckpointData> checkpoints = Territories[i].Checkpoints;
                for (int j = 0; j < checkpoints.Count; j++)
                {
                    if (checkpoints[j].TimesWon > 0)
                    {
                        highestCheckpoint = checkpoints[j];
                    }
                }
            }
            return highestCheckpoint;
        }

        public void NotifyProgressChanged(int battlegroundNumber, int arenaNumber)
        {
            EventTools.Fire(CampaignProgressChangedEvent, battlegroundNumber, arenaNumber);
        }

        /// <summary>
        /// Expects CampaignProperties to report at least one territory, since index 0 is unlocked
        /// afterwards.
        /// </summary>
        private void InitCampaignData()
        {
            Territories.Clear();
            var campaignProperties = new CampaignProperties();
            for (int territoryIndex = 0; territoryIndex < campaignProperties.TerritoryCount; territoryIndex++)
            {
                var territory = TerritoryData.Create(campaignProperties, territoryIndex);
                Territories.Add(territory);
            }

            // unlock first territory by default
            Territories[0].Unlock();
        }

        private void OnPropertiesChanged()
        {
            // Rebuilds only when empty, so saved progress is never replaced when properties
            // change.
            if (Territories.Count == 0)
            {
                InitCampaignData();
            }
        }
    }
}
