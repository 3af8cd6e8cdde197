using System.Collections.Generic;

namespace StorageHelpers
{
    /// <summary>
    /// Stores a list of objects as a list of their dictionaries.
    /// </summary>
    public static class SubListDictionary<T> where T : IDictionaryStored, new()
    {
        /// <summary>
        /// A new T for each dictionary of the list stored at key; empty when there is none.
        /// </summary>
        public static List<T> FromStorage(Dictionary<string, object> storage, string key)
        {
            var list = new List<T>();
            foreach (Dictionary<string, object> stored in SubList<Dictionary<string, object>>.DeserializeOrCreateList(storage, key))
            {
                var item = new T();
                item.Deserialize(stored);
                list.Add(item);
            }
            return list;
        }

        public static List<object> ToStorage(List<T> list)
        {
            var stored = new List<object>(list.Count);
            foreach (T item in list)
            {
                stored.Add(item.Serialize());
            }
            return stored;
        }
    }
}
