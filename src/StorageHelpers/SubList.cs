using System.Collections.Generic;
using UnityEngine;

namespace StorageHelpers
{
    /// <summary>
    /// Stores a list of plain values as the List&lt;object&gt; storage holds.
    /// </summary>
    public static class SubList<T>
    {
        /// <summary>
        /// The list stored at key, or a new empty one when there is none.
        /// </summary>
        public static List<T> DeserializeOrCreateList(Dictionary<string, object> storage, string key)
        {
            var stored = DictionaryField.Get<List<object>>(storage, null, key);
            return stored != null ? FromStorage(stored) : new List<T>();
        }

        public static List<object> ToStorage(List<T> list)
        {
            var stored = new List<object>(list.Count);
            foreach (T item in list)
            {
                stored.Add(item);
            }
            return stored;
        }

        /// <summary>
        /// Numbers are converted to T; items that are not a T are logged and left out.
        /// </summary>
        public static List<T> FromStorage(List<object> stored)
        {
            var list = new List<T>(stored.Count);
            foreach (object item in stored)
            {
                T value;
                if (DictionaryField.TryConvert(item, out value))
                {
                    list.Add(value);
                }
                else
                {
                    Debug.LogErrorFormat("[SubList] Left out a stored {0}, not a {1}.", item == null ? "null" : item.GetType().ToString(), typeof(T));
                }
            }
            return list;
        }
    }
}
