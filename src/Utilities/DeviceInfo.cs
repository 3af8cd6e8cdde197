using System;
using UnityEngine;

namespace MELROREN.Utilities
{
    /// <summary>
    /// Identifies this install of the game: the id is created once and kept in PlayerPrefs, so it
    /// stays the same across starts until the app's data is deleted.
    /// </summary>
    public static class DeviceInfo
    {
        private const string UniqueIDKey = "DeviceInfo.UniqueID";

        public static string UniqueID
        {
            get
            {
                var id = PlayerPrefs.GetString(UniqueIDKey, string.Empty);
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString(UniqueIDKey, id);
                    PlayerPrefs.Save();
                }
                return id;
            }
        }
    }
}
