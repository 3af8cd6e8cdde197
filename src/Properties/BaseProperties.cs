using System.Collections.Generic;
using MELROREN.Controller;
using UnityEngine;

namespace MELROREN.Properties
{
    /// <summary>
    /// Typed reads of the game data under one base key: a name reads the key
    /// "&lt;baseKey&gt;.&lt;name&gt;", e.g. "player" and "xpNeeded" read "player.xpNeeded".
    /// </summary>
    public class BaseProperties
    {
        public BaseProperties(string baseKey)
        {
            BaseKey = baseKey;
        }

        public string BaseKey { get; private set; }

        /// <summary>
        /// For keys the data must have: an absent key is logged as an error and gives the default.
        /// </summary>
        public T GetProperty<T>(string name, T defaultValue)
        {
            if (!HasProperty(name))
            {
                Debug.LogErrorFormat("[{0}] Property {1} is missing. Using the default {2}.",
                    GetType().Name, FullKey(name), defaultValue);
                return defaultValue;
            }
            return GetOptionalProperty(name, defaultValue);
        }

        /// <summary>
        /// For keys that may be absent, such as trait values: the default is given without an
        /// error.
        /// </summary>
        public T GetOptionalProperty<T>(string name, T defaultValue)
        {
            IPropertiesManager manager = Manager;
            return manager == null ? defaultValue : manager.GetProperty(FullKey(name), defaultValue);
        }

        /// <summary>
        /// One entry of a comma-separated list holding a value per battleground, counted from 1:
        /// "0,2,5" gives 0 at battleground 1 and 5 at battleground 3. Battlegrounds past the list
        /// reuse its last entry. An absent or empty list, or a battleground below 1, gives the
        /// default.
        /// </summary>
        public T GetOptionalPropertyAt<T>(int index, string name, T defaultValue)
        {
            List<T> values = GetOptionalProperty<List<T>>(name, null);
            if (values == null || values.Count == 0)
            {
                return defaultValue;
            }
            if (index < 1)
            {
                Debug.LogErrorFormat("[{0}] Can't read {1} at battleground {2}: battlegrounds count from 1.",
                    GetType().Name, FullKey(name), index);
                return defaultValue;
            }
            return values[Mathf.Min(index, values.Count) - 1];
        }

        public bool HasProperty(string name)
        {
            return GetOptionalProperty<string>(name, null) != null;
        }

        private string FullKey(string name)
        {
            return BaseKey + "." + name;
        }

        private static IPropertiesManager Manager
        {
            get
            {
                RootController root = RootController.Instance;
                if (root == null || root.PropertiesManager == null)
                {
                    Debug.LogError("[BaseProperties] There is no properties manager to read from.");
                    return null;
                }
                return root.PropertiesManager;
            }
        }
    }
}
