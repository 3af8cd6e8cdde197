/*
 * Reads player level tables under "player": XP needed and health per level. Both are lists where
 * index 0 is level 1. It also reads the starting coins and diamonds and the default deck. MaxLevel
 * is limited by whichever table is shorter.
 */
using System;
using System.Collections.Generic;

namespace MELROREN.Properties
{
    public class PlayerProperties : BaseProperties
    {
        public PlayerProperties() : base("player")
        {
        }

        public int MaxLevel
        {
            get
            {
                List<int> xp = this._playerXP;
                List<float> hp = this._playerHealth;
                if (xp.Count != hp.Count)
                {
                    UnityEngine.Debug.LogWarningFormat(
                        "The lengths of properties xpNeeded ({0}) and playerHealth ({1}) don't match. I'll assume the shortest length as the max level.",
                        xp.Count, hp.Count);
                }

                // With 10 XP entries and 8 health entries, the max level is 8.
                return xp.Count < hp.Count ? xp.Count : hp.Count;
            }
        }

        /// <summary>
        /// A level of 0 or less logs an error and returns -1, and a level past the table uses the
        /// last entry. An empty health table with level 1 or more clamps the level to 0, and
        /// indexing then throws.
        /// </summary>
        public float GetPlayerHealthAtLevel(int level)
        {
            if (level <= 0)
            {
                UnityEngine.Debug.LogErrorFormat("level should be >= 1, but was {0}", level);
                return -1;
            }
            
            List<float> healths = this._playerHealth;
            if (level > healths.Count)
            {
                UnityEngine.Debug.LogWarningFormat("Trying to get player health for level {0}, but the properties only define levels up to {1}. Using the value for level {1}.", level, healths.Count);
                level = healths.Count;
            }
            return healths [level - 1];
        }
        
        /// <summary>
        /// Unlike health, a level past the table is not clamped; it logs an error and returns -1.
        /// </summary>
        public int GetXPNeededForLevel(int level)
        {
            if (level < 1)
            {
                UnityEngine.Debug.LogErrorFormat ("level should be >= 1, but was {0}", level);
                return -1;
            }
            List<int> xp = this._playerXP;
            if(xp.Count < level)
            {
                UnityEngine.Debug.LogErrorFormat("Trying to get xpNeeded for level {0}, but the properties only define levels up to {1}.", level, xp.Count);
                return -1;
            }
            return xp [level - 1];
        }

        public long StartCoins
        {
            get
            {
                // Both starting balances fall back to 250 when unset.
                return this.GetProperty<long>("startAmountCoins", 250);
            }
        }

        public long StartDiamonds
        {
            get
            {
                return this.GetProperty<long>("startAmountDiamonds", 250);
            }
        }

        public List<string> DefaultDeckCardNames
        {
            get
            {
                return this.GetProperty<List<string>>("defaultDeck", new List<string>());
            }
        }

        private List<float> _playerHealth
        {
            get
            {
                return this.GetProperty<List<float>>("playerHealth", new List<float>());
            }
        }
        
        private List<int> _playerXP
        {
            get
            {
                return this.GetProperty<List<int>>("xpNeeded", new List<int>());
            }
        }
    }
}
