/*
 * Reads one campaign checkpoint's data: its numbers, how its opponent is set up, and its rewards.
 * The constructor takes 0-based territory and checkpoint numbers and builds a 1-based key, and
 * CreateFromIdentifier turns a 1-based identifier string back into those numbers. OpponentHealth
 * is not stored here; it is looked up in the player health table at the opponent's XP level.
 */
using System;
using System.Collections.Generic;

namespace MELROREN.Properties {
	public class CheckpointProperties : BaseProperties {
		/// <summary>
		/// Territory 0, checkpoint 2 gives the key "campaign_1_3".
		/// </summary>
		public CheckpointProperties (int territory, int checkpoint) : base (string.Format ("campaign_{0}_{1}", territory + 1, checkpoint + 1))
		{
		}

		public int TerritoryNumber
		{
			get
			{
				return this.GetProperty<int>("territory", -1);
			}
		}

		public int CheckpointNumber
		{
			get
			{
				return this.GetProperty<int>("checkpoint", -1);
			}
		}
  
        // OPPONENT-DETERMINING PROPERTIES
        public int OpponentCardsLevelupAmount
        {
        	get
        	{
        		// Falls back to -1 when missing.
        		return this.GetProperty<int>("opponentCardsLevelupAmount", -1);
        	}
        }

        public int OpponentLevelupAmount
        {
            get
            {
                return this.GetProperty<int>("opponentLevelupAmount", 0);
            }
        }


        public int OpponentXPLevel
        {
            get
            {
                // Falls back to 1; it also picks the row that OpponentHealth reads.
                return this.GetProperty<int>("opponentXpLevel", 1);
            }
        }
        
        public List<string> OpponentCards
        {
        	get
        	{
        		// The fallback is null, so callers must handle a checkpoint with no opponent card
        		// list.
        		return this.GetProperty<List<string>>("opponentCards", null);
        	}
        }

        public List<int> OpponentCardsLevels
        {
            get
            {
                return this.GetProperty<List<int>>("opponentCardsLevels", null);
            }
        }

        public float OpponentEnergyGainPerSecond
        {
            get
            {
                return this.GetProperty<float>("opponentEnergyGainPerSecond", 0.3f);
            }
        }

        /// <summary>
        /// Builds a fresh PlayerProperties on each read. An XP level of 3 reads the third
        /// "playerHealth" entry, with the clamping and -1 handling of GetPlayerHealthAtLevel.
        /// </summary>
        public float OpponentHealth
        {
            get
            {
                PlayerProperties playerProperties = new PlayerProperties();
                return playerProperties.GetPlayerHealthAtLevel(this.OpponentXPLevel);
            }
        }
        
        public int CoinRewardAmount
        {
        	get
        	{
        		return this.GetProperty<int>("coinRewardAmount", 0);
        	}
        }

        /// <summary>
        /// Needs both reward properties, so a card reward without coins, or coins without a card,
        /// counts as no reward.
        /// </summary>
        public bool HasFirstVictoryReward
        {
            get
            {
                return HasProperty("firstVictoryRewardCard") && HasProperty("firstVictoryRewardCoins");
            }
        }

        public string FirstVictoryRewardCard
        {
            get
            {
                return this.GetProperty<string>("firstVictoryRewardCard", string.Empty);
            }
        }

        public int FirstVictoryRewardCoins
        {
            get
            {
                return this.GetProperty<int>("firstVictoryRewardCoins", 0);
            }
        }

        public int VictoryPoints
        {
            get
            {
                return this.GetProperty<int>("victoryPoints", 0);
            }
        }
        
        /// <summary>
        /// Takes a 1-based identifier such as "properties.campaign_1_1". The prefix
        /// "properties.campaign_" is dropped, which leaves "1_1".
        /// </summary>
        public static CheckpointProperties CreateFromIdentifier(string identifier)
        {
            // identifier is "properties.campaign_1_1", so let's prune that.
            identifier = identifier.Substring("properties.campaign_".Length);
            // and get the first index of "_"
            int underscoreIndex = identifier.IndexOf("_", StringComparison.Ordinal);
            // For "properties.campaign_2_5", the trimmed "2_5" splits into "2" and "5", and the
            // constructor gets (1, 4), which rebuilds "campaign_2_5". The identifier must be
            // longer than the prefix and contain an underscore after it, or Substring throws.
            string territoryPart = identifier.Substring(0, underscoreIndex);
            string checkpointPart = identifier.Substring(underscoreIndex + 1);
            int territory = 0;
            int checkpoint = 0;
            // Non-numeric parts log an error and return null instead of throwing.
            if (!Int32.TryParse(territoryPart, out territory))
            {
                UnityEngine.Debug.LogErrorFormat("Can't read territory from '{0}'.", identifier);
                return null;
            }
            if (!Int32.TryParse(checkpointPart, out checkpoint))
            {
                UnityEngine.Debug.LogErrorFormat("Can't read checkpoint from '{0}'.", identifier);
                return null;
            }
            // The parsed numbers are 1-based and the constructor takes 0-based ones.
            return new CheckpointProperties(territory - 1, checkpoint - 1);
        }
    }
}
