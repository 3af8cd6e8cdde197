using System;
using System.Collections.Generic;
using System.Globalization;
using IXBERO.Storage;
using UnityEngine;

namespace StorageHelpers
{
    /// <summary>
    /// Reads and writes single values of a storage dictionary. Storage read back from text holds
    /// every whole number as a long and every other number as a double, so stored numbers are
    /// converted to the type asked for.
    /// </summary>
    public static class DictionaryField
    {
        /// <summary>
        /// The value at key as T; defaultValue when the key is missing, holds null, or holds a value
        /// that is not a T (logged).
        /// </summary>
        public static T Get<T>(Dictionary<string, object> storage, T defaultValue, string key)
        {
            object value;
            if (!storage.TryGetValue(key, out value) || value == null)
            {
                return defaultValue;
            }

            T result;
            if (TryConvert(value, out result))
            {
                return result;
            }

            Debug.LogErrorFormat("[DictionaryField] Key \"{0}\" holds a {1}, not a {2}.", key, value.GetType(), typeof(T));
            return defaultValue;
        }

        /// <summary>
        /// Values storage cannot hold (see Storage.VerifyType) are logged and not stored.
        /// </summary>
        public static void Set<T>(Dictionary<string, object> storage, string key, T value)
        {
            if (Storage.VerifyType(value))
            {
                storage[key] = value;
            }
            else
            {
                Debug.LogErrorFormat("[DictionaryField] A {0} cannot be stored at key \"{1}\".", typeof(T), key);
            }
        }

        /// <summary>
        /// Fills defaultValue from the dictionary stored at key, when there is one, and returns it.
        /// </summary>
        public static T GetIDictionaryStored<T>(Dictionary<string, object> storage, T defaultValue, string key) where T : IDictionaryStored
        {
            var stored = Get<Dictionary<string, object>>(storage, null, key);
            if (stored != null)
            {
                defaultValue.Deserialize(stored);
            }
            return defaultValue;
        }

        public static void SetIDictionaryStored(Dictionary<string, object> storage, string key, IDictionaryStored value)
        {
            Set(storage, key, value.Serialize());
        }

        /// <summary>
        /// A stored value as T: as it is when it is a T, converted when both are numbers. Null
        /// passes for types that can hold it.
        /// </summary>
        internal static bool TryConvert<T>(object value, out T result)
        {
            result = default(T);
            if (value == null)
            {
                return !typeof(T).IsValueType;
            }
            if (value is T)
            {
                result = (T)value;
                return true;
            }
            // result still holds default(T), which is a number exactly when T is a number type.
            if (!Storage.IsNumber(value) || !Storage.IsNumber(result))
            {
                return false;
            }
            try
            {
                result = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }
}
