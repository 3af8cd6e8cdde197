/*
 * Mirrors the StorageHelpers API with thin wrappers. Each method passes its arguments unchanged to
 * the global StorageHelpers member of the same name and returns that result, adding no checks,
 * conversions or state of its own. Any behaviour on missing keys, null lists or wrong types is
 * therefore whatever the global helpers do.
 */
using System.Collections.Generic;

// The game's files import these helpers both as StorageHelpers and as MELROREN.StorageHelpers, and
// inside namespace MELROREN a qualified StorageHelpers.X binds to MELROREN.StorageHelpers. So this
// namespace holds the same names, forwarding to the one implementation in StorageHelpers.
namespace MELROREN.StorageHelpers
{
    /// <summary>
    /// The game's name for StorageHelpers.IDictionaryStored; every helper takes either.
    /// </summary>
    public interface IDictionaryStored : global::StorageHelpers.IDictionaryStored
    {
    }

    /// <summary>
    /// See StorageHelpers.DictionaryField.
    /// </summary>
    public static class DictionaryField
    {
        public static T Get<T>(Dictionary<string, object> storage, T defaultValue, string key)
        {
            // Without global:: the name StorageHelpers would bind to this namespace. The call
            // would then reach this same method and recurse until the stack overflows, and every
            // forwarding line below depends on the prefix in the same way.
            return global::StorageHelpers.DictionaryField.Get(storage, defaultValue, key);
        }

        public static void Set<T>(Dictionary<string, object> storage, string key, T value)
        {
            global::StorageHelpers.DictionaryField.Set(storage, key, value);
        }

        public static T GetIDictionaryStored<T>(Dictionary<string, object> storage, T defaultValue, string key) where T : global::StorageHelpers.IDictionaryStored
        {
            return global::StorageHelpers.DictionaryField.GetIDictionaryStored(storage, defaultValue, key);
        }

        public static void SetIDictionaryStored(Dictionary<string, object> storage, string key, global::StorageHelpers.IDictionaryStored value)
        {
            global::StorageHelpers.DictionaryField.SetIDictionaryStored(storage, key, value);
        }
    }

    /// <summary>
    /// See StorageHelpers.SubList.
    /// </summary>
    public static class SubList<T>
    {
        public static List<T> DeserializeOrCreateList(Dictionary<string, object> storage, string key)
        {
            return global::StorageHelpers.SubList<T>.DeserializeOrCreateList(storage, key);
        }

        /// <summary>
        /// Same T in and out: ToStorage gives the List&lt;object&gt; form that the global helper
        /// stores, and FromStorage turns such a list back into List&lt;T&gt;.
        /// </summary>
        public static List<object> ToStorage(List<T> list)
        {
            return global::StorageHelpers.SubList<T>.ToStorage(list);
        }

        public static List<T> FromStorage(List<object> stored)
        {
            return global::StorageHelpers.SubList<T>.FromStorage(stored);
        }
    }

    /// <summary>
    /// See StorageHelpers.SubListDictionary.
    /// </summary>
    public static class SubListDictionary<T> where T : global::StorageHelpers.IDictionaryStored, new()
    {
        /// <summary>
        /// The forwarded call compiles only if this T meets the constraints of the global
        /// SubListDictionary&lt;T&gt;, so the constraints on this class have to cover them.
        /// </summary>
        public static List<T> FromStorage(Dictionary<string, object> storage, string key)
        {
            return global::StorageHelpers.SubListDictionary<T>.FromStorage(storage, key);
        }

        public static List<object> ToStorage(List<T> list)
        {
            return global::StorageHelpers.SubListDictionary<T>.ToStorage(list);
        }
    }

    /// <summary>
    /// See StorageHelpers.SubDictionary.
    /// </summary>
    public static class SubDictionary
    {
        public static Dictionary<string, T> Get<T>(Dictionary<string, object> storage, Dictionary<string, T> defaultValue, string key)
        {
            return global::StorageHelpers.SubDictionary.Get(storage, defaultValue, key);
        }

        public static void Set<T>(Dictionary<string, object> storage, string key, Dictionary<string, T> dict)
        {
            global::StorageHelpers.SubDictionary.Set(storage, key, dict);
        }

        public static Dictionary<string, object> GetOrCreate(Dictionary<string, object> storage, string key)
        {
            return global::StorageHelpers.SubDictionary.GetOrCreate(storage, key);
        }
    }
}
