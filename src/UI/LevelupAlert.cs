/*
 * Shows the level reached and animates the player's health change between the old and new level.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class LevelupAlert : Alert
    {
        [SerializeField]
        private Text levelReachedText = null;

        [SerializeField]
        private NumberChangeAnimator healthAnimator = null;

        public int Health
        {
            get;
            private set;
        }
        public int DeltaHealth
        {
            get;
            private set;
        }
        public override bool Cancellable
        {
            get { return false; }
        }

        public void Init(int oldLevel, int newLevel)
        {
            TextLocalizer.SetOriginalText(levelReachedText, Localization.Format(Localization.Key("LEVEL_UP_REWARD_TITLE"), Localization.Integer(newLevel)));

            var properties = new PlayerProperties();

            // Levels below 1 count as 0 health; e.g. going from level 0 to 1 animates from 0 up by
            // the full level-1 health. Both values are rounded to whole numbers before the
            // difference is taken.
            int oldHealth = Mathf.RoundToInt(oldLevel >= 1 ? properties.GetPlayerHealthAtLevel(oldLevel) : 0);
            int newHealth = Mathf.RoundToInt(newLevel >= 1 ? properties.GetPlayerHealthAtLevel(newLevel) : 0);

            SetHealth(oldHealth, newHealth - oldHealth);
        }

        /// <summary>
        /// Can also be called directly to show any health and delta without going through levels.
        /// </summary>
        public void SetHealth(int health, int deltaHealth)
        {
            Health = health;
            DeltaHealth = deltaHealth;
            healthAnimator.SetNumberChange(DeltaHealth, Health);
        }
    }
}
