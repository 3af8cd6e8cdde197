using System;
using System.Collections.Generic;
using MELROREN.Model;
using UnityEngine;

namespace MELROREN.Controller
{
    /// <summary>
    /// The player's settings, kept in the game's storage: music, sound, notifications and the
    /// last tab chosen in each tab view. PreferenceChangedEvent names the key that was set. Music
    /// and sound are also kept in PlayerPrefs, which the splash reads before storage is loaded.
    /// </summary>
    public class GamePreferences : ObservableData, IController
    {
        private const string MusicOnKey = "MusicOn";
        private const string SoundOnKey = "SoundOn";
        private const string NotificationsOnKey = "NotificationsOn";
        private const string LastSelectedTabKeyPrefix = "LastSelectedTab.";

        public GamePreferences(Dictionary<string, object> storage) : base(storage)
        {
            ValueChangedEvent += OnValueChanged;
        }

        public event Action<string> PreferenceChangedEvent;

        public bool MusicOn
        {
            get { return Get(MusicOnKey, true); }
            set { Set(MusicOnKey, value); }
        }

        public bool SoundOn
        {
            get { return Get(SoundOnKey, true); }
            set { Set(SoundOnKey, value); }
        }

        public bool NotificationsOn
        {
            get { return Get(NotificationsOnKey, true); }
            set { Set(NotificationsOnKey, value); }
        }

        /// <summary>
        /// -1 when no tab of that view was chosen yet. Stored as a long, the number type storage
        /// reads back.
        /// </summary>
        public int GetLastSelectedTab(string tabView)
        {
            return (int)Get(LastSelectedTabKeyPrefix + tabView, -1L);
        }

        public void SetLastSelectedTab(string tabView, int tab)
        {
            Set(LastSelectedTabKeyPrefix + tabView, (long)tab);
        }

        public void Delete()
        {
            ValueChangedEvent -= OnValueChanged;
        }

        private void OnValueChanged(string key, object oldValue, object newValue)
        {
            if (key == MusicOnKey || key == SoundOnKey)
            {
                PlayerPrefs.SetInt(key, (bool)newValue ? 1 : 0);
            }
            if (PreferenceChangedEvent != null)
            {
                PreferenceChangedEvent(key);
            }
        }
    }
}
