using System.Collections.Generic;
using UnityEngine;

namespace StorageHelpers
{
    /// <summary>
    /// Stores a dictionary of plain values, or hands out a nested storage dictionary.
    /// </summary>
    public static class SubDictionary
    {
        /// <summary>
        /// A copy of the dictionary stored at key with its numbers converted to T (values that are
        /// not a T are logged and left out); defaultValue when there is none.
        /// </summary>
        public static Dictionary<string, T> Get<T>(Dictionary<string, object> storage, Dictionary<string, T> defaultValue, string key)
        {
            var stored = DictionaryField.Get<Dictionary<string, object>>(storage, null, key);
            if (stored == null)
            {
                return defaultValue;
            }

            var dict = new Dictionary<string, T>();
            foreach (KeyValuePair<string, object> pair in stored)
            {
                T value;
                if (DictionaryField.TryConvert(pair.Value, out value))
                {
                    dict[pair.Key] = value;
                }
                else
                {
                    Debug.LogErrorFormat("[SubDictionary] Left out \"{0}\" of \"{1}\": not a {2}.", pair.Key, key, typeof(T));
                }
            }
            return dict;
        }

        public static void Set<T>(Dictionary<string, object> storage, string key, Dictionary<string, T> dict)
        {
            var stored = new Dictionary<string, object>();
            foreach (KeyValuePair<string, T> pair in dict)
            {
                stored[pair.Key] = pair.Value;
            }
            DictionaryField.Set(storage, key, stored);
        }

        /// <summary>
        /// The dictionary stored at key itself, so changes to it are saved with storage; an empty
        /// one is added when there is none.
        /// </summary>
        public static Dictionary<string, object> GetOrCreate(Dictionary<string, object> storage, string key)
        {
            var stored = DictionaryField.Get<Dictionary<string, object>>(storage, null, key);
            if (stored == null)
            {
                stored = new Dictionary<string, object>();
                storage[key] = stored;
            }
            return stored;
        }
    }
}
