using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELROREN.Utilities
{
    /// <summary>
    /// A dictionary the inspector can edit: keys and values are serialized as two parallel lists,
    /// paired by index. Subclass it with concrete types, as the inspector shows no open generic
    /// class. A key listed twice keeps its last value.
    /// </summary>
    [Serializable]
    public class SerializedDictionaryBase<TKey, TValue>
    {
        [SerializeField]
        private List<TKey> keys = new List<TKey>();

        [SerializeField]
        private List<TValue> values = new List<TValue>();

        [NonSerialized]
        private Dictionary<TKey, TValue> _lookup;

        public ICollection<TKey> Keys
        {
            get { return Lookup.Keys; }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a key that has no entry.
        /// </summary>
        public TValue this[TKey key]
        {
            get { return Lookup[key]; }
        }

        private Dictionary<TKey, TValue> Lookup
        {
            get
            {
                // Built on first use from the serialized lists; a key without a value (the lists
                // differ in length) is left out.
                if (_lookup == null)
                {
                    _lookup = new Dictionary<TKey, TValue>();
                    for (int i = 0, n = Math.Min(keys.Count, values.Count); i < n; i++)
                    {
                        _lookup[keys[i]] = values[i];
                    }
                }
                return _lookup;
            }
        }
    }
}
