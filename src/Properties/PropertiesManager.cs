using System;
using System.Collections.Generic;
using System.Globalization;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN.Properties
{
    /// <summary>
    /// The game data, loaded once from the "properties" text in Resources. Values are kept as text
    /// and converted on every read, so callers never share a list.
    /// </summary>
    public class PropertiesManager : IPropertiesManager
    {
        /// <summary>
        /// Name of the game data text under Resources.
        /// </summary>
        public const string PropertiesFileName = "properties";

        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        /// <summary>
        /// Loads the game data at once, since the controllers made right after read it in their
        /// constructors. A missing file is logged and leaves the properties empty.
        /// </summary>
        public PropertiesManager()
        {
            TextAsset asset = Resources.Load<TextAsset>(PropertiesFileName);
            if (asset == null)
            {
                Debug.LogErrorFormat("[PropertiesManager] No properties file '{0}' in Resources.", PropertiesFileName);
            }
            else
            {
                _properties = Parser.ParsePropertyFileFormat(asset.text);
            }
            EventTools.Fire(PropertiesSetEvent);
        }

        public event Action PropertiesSetEvent;

        /// <summary>
        /// Kept for listeners; the shipped values do not change while the game runs.
        /// </summary>
        public event Action<string, PropertyChange> PropertyChangedEvent;

        public IEnumerable<string> Keys
        {
            get { return _properties.Keys; }
        }

        public T GetProperty<T>(string key, T defaultValue)
        {
            return GetConverted(_properties, key, defaultValue);
        }

        /// <summary>
        /// The value of a key in parsed properties, converted to T; the default when the key is
        /// absent, or when the text does not convert (logged).
        /// </summary>
        internal static T GetConverted<T>(Dictionary<string, string> properties, string key, T defaultValue)
        {
            string text;
            if (!properties.TryGetValue(key, out text))
            {
                return defaultValue;
            }
            T value;
            if (!TryConvert(text, out value))
            {
                Debug.LogErrorFormat("[PropertiesManager] Can't read '{0}' of property {1} as {2}. Using the default {3}.",
                    text, key, typeof(T).Name, defaultValue);
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Converts property text to int, long, float, string or a List of them. Numbers use the
        /// invariant culture ("0.5"); lists are comma separated, items trimmed and empty items
        /// skipped, so "" is an empty list. One bad item fails the whole list.
        /// </summary>
        private static bool TryConvert<T>(string text, out T value)
        {
            object converted;
            bool succeeded;
            Type type = typeof(T);
            if (type == typeof(List<int>))
            {
                List<int> list;
                succeeded = TryConvertList(text, out list);
                converted = list;
            }
            else if (type == typeof(List<long>))
            {
                List<long> list;
                succeeded = TryConvertList(text, out list);
                converted = list;
            }
            else if (type == typeof(List<float>))
            {
                List<float> list;
                succeeded = TryConvertList(text, out list);
                converted = list;
            }
            else if (type == typeof(List<string>))
            {
                List<string> list;
                succeeded = TryConvertList(text, out list);
                converted = list;
            }
            else
            {
                succeeded = TryConvertValue(type, text, out converted);
            }
            value = succeeded ? (T) converted : default(T);
            return succeeded;
        }

        private static bool TryConvertList<TItem>(string text, out List<TItem> list)
        {
            list = new List<TItem>();
            foreach (string item in Parser.ParseCSV(text, false))
            {
                object converted;
                if (!TryConvertValue(typeof(TItem), item.Trim(), out converted))
                {
                    list = null;
                    return false;
                }
                list.Add((TItem) converted);
            }
            return true;
        }

        private static bool TryConvertValue(Type type, string text, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                value = text;
                return true;
            }
            if (type == typeof(int))
            {
                int result;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                {
                    value = result;
                    return true;
                }
                return false;
            }
            if (type == typeof(long))
            {
                long result;
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                {
                    value = result;
                    return true;
                }
                return false;
            }
            if (type == typeof(float))
            {
                float result;
                if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    value = result;
                    return true;
                }
                return false;
            }
            Debug.LogErrorFormat("[PropertiesManager] Properties can't be read as {0}.", type.Name);
            return false;
        }
    }
}
