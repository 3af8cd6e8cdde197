// Stand-in for the Unity engine: PlayerPrefs, kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";

        private static Dictionary<string, string> _values;

        private static string _loadedFrom;

        public static bool HasKey(string key)
        {
            return Values().ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            string text;
            return Values().TryGetValue(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string text;
            return Values().TryGetValue(key, out text) ? text : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static void DeleteKey(string key)
        {
            if (Values().Remove(key))
                Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in Values())
                lines.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
            File.WriteAllLines(FilePath(), lines);
        }

        /// <summary>
        /// Every Set rewrites the whole file at once here, while Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        private static void Set(string key, string value)
        {
            Values()[key] = value;
            Save();
        }

        private static string FilePath()
        {
            return Path.Combine(Application.persistentDataPath, FileName);
        }

        private static Dictionary<string, string> Values()
        {
            if (_values != null && _loadedFrom == FilePath())
                return _values;
            _loadedFrom = FilePath();
            _values = new Dictionary<string, string>();
            if (File.Exists(_loadedFrom))
            {
                foreach (string line in File.ReadAllLines(_loadedFrom))
                {
                    int split = line.IndexOf('=');
                    if (split > 0)
                        _values[Uri.UnescapeDataString(line.Substring(0, split))] = Uri.UnescapeDataString(line.Substring(split + 1));
                }
            }
            return _values;
        }
    }
}
