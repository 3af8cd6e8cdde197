using System;
using System.Collections.Generic;

namespace MELROREN.Properties
{
    public enum PropertyChange
    {
        ValueChanged
    }

    /// <summary>
    /// The game data: flat "key=value" properties, read typed.
    /// </summary>
    public interface IPropertiesManager
    {
        IEnumerable<string> Keys { get; }

        /// <summary>
        /// The property converted to T (int, long, float, string, or a List of them from
        /// comma-separated text), or the default when the key is absent.
        /// </summary>
        T GetProperty<T>(string key, T defaultValue);

        /// <summary>
        /// All properties were set.
        /// </summary>
        event Action PropertiesSetEvent;

        /// <summary>
        /// The properties under a base key changed; the argument is that base key.
        /// </summary>
        event Action<string, PropertyChange> PropertyChangedEvent;
    }
}
