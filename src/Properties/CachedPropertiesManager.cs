using System.Collections.Generic;

namespace MELROREN.Properties
{
    /// <summary>
    /// Properties of a single text given by the caller (such as the world map layout), parsed once
    /// by Load and read with the same conversions as the game data.
    /// </summary>
    public class CachedPropertiesManager
    {
        private readonly string _text;
        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        public CachedPropertiesManager(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Until this is called every read gives its default.
        /// </summary>
        public void Load()
        {
            _properties = Parser.ParsePropertyFileFormat(_text ?? string.Empty);
        }

        public T GetProperty<T>(string key, T defaultValue)
        {
            return PropertiesManager.GetConverted(_properties, key, defaultValue);
        }
    }
}
