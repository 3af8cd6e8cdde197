// Stand-in for the GameSparks SDK: GSData (a JSON object as a dictionary), GSObject and GSRequestData.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    /// <summary>
    /// A JSON object. Numbers read from JSON are long or double; the typed getters convert
    /// between number types and return null for a missing key or a value of another kind.
    /// </summary>
    public class GSData
    {
        private readonly IDictionary<string, object> _data;

        public GSData() : this(new Dictionary<string, object>())
        {
        }

        public GSData(IDictionary<string, object> data)
        {
            _data = data ?? new Dictionary<string, object>();
        }

        public IDictionary<string, object> BaseData
        {
            get { return _data; }
        }

        public string JSON
        {
            get { return JsonConvert.SerializeObject(ToPlain(_data)); }
        }

        public bool ContainsKey(string key)
        {
            return _data.ContainsKey(key);
        }

        /// <summary>Strings as they are; numbers and booleans as their invariant text.</summary>
        public string GetString(string key)
        {
            object value = Get(key);
            if (value is string)
                return (string)value;
            if (value is bool || IsNumber(value))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return null;
        }

        public int? GetInt(string key)
        {
            long? value = GetLong(key);
            if (!value.HasValue || value.Value < int.MinValue || value.Value > int.MaxValue)
                return null;
            return (int)value.Value;
        }

        public long? GetLong(string key)
        {
            object value = Get(key);
            if (!IsNumber(value))
                return null;
            try
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        public float? GetFloat(string key)
        {
            object value = Get(key);
            return IsNumber(value) ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : (float?)null;
        }

        public bool? GetBoolean(string key)
        {
            object value = Get(key);
            return value is bool ? (bool)value : (bool?)null;
        }

        public GSData GetGSData(string key)
        {
            return AsGSData(Get(key));
        }

        /// <summary>Null when the key is missing or holds no list; items that are not objects are left out.</summary>
        public List<GSData> GetGSDataList(string key)
        {
            IEnumerable items = Get(key) as IEnumerable;
            if (items == null || items is string || items is IDictionary)
                return null;
            List<GSData> list = new List<GSData>();
            foreach (object item in items)
            {
                GSData data = AsGSData(item);
                if (data != null)
                    list.Add(data);
            }
            return list;
        }

        public override string ToString()
        {
            return JSON;
        }

        internal static GSData FromJson(string json)
        {
            // Text that looks like a date stays text, as the SDK's own parser leaves it.
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return new GSData((IDictionary<string, object>)FromToken(JObject.Load(reader)));
            }
        }

        private object Get(string key)
        {
            object value;
            return key != null && _data.TryGetValue(key, out value) ? value : null;
        }

        private static GSData AsGSData(object value)
        {
            if (value is GSData)
                return (GSData)value;
            IDictionary<string, object> dictionary = value as IDictionary<string, object>;
            return dictionary != null ? new GSData(dictionary) : null;
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is double || value is float || value is decimal ||
                   value is short || value is byte || value is uint || value is ulong;
        }

        /// <summary>GSData, dictionaries and lists as plain JSON values.</summary>
        private static object ToPlain(object value)
        {
            if (value is GSData)
                return ToPlain(((GSData)value).BaseData);
            IDictionary<string, object> dictionary = value as IDictionary<string, object>;
            if (dictionary != null)
            {
                Dictionary<string, object> plain = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> pair in dictionary)
                    plain[pair.Key] = ToPlain(pair.Value);
                return plain;
            }
            IDictionary other = value as IDictionary;
            if (other != null)
            {
                Dictionary<string, object> plain = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in other)
                    plain[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToPlain(entry.Value);
                return plain;
            }
            if (value is IEnumerable && !(value is string))
            {
                List<object> plain = new List<object>();
                foreach (object item in (IEnumerable)value)
                    plain.Add(ToPlain(item));
                return plain;
            }
            return value;
        }

        private static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                        dictionary[property.Name] = FromToken(property.Value);
                    return dictionary;
                case JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (JToken item in (JArray)token)
                        list.Add(FromToken(item));
                    return list;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }

    /// <summary>A response as it comes from the server, before its typed wrapper is made.</summary>
    public class GSObject : GSData
    {
        internal GSObject(IDictionary<string, object> data) : base(data)
        {
        }
    }

    /// <summary>The body of a request, filled by the typed request's setters.</summary>
    public class GSRequestData : GSData
    {
        public GSRequestData AddString(string key, string value)
        {
            BaseData[key] = value;
            return this;
        }

        public GSRequestData AddNumber(string key, long value)
        {
            BaseData[key] = value;
            return this;
        }

        internal GSRequestData AddBoolean(string key, bool value)
        {
            BaseData[key] = value;
            return this;
        }

        public GSRequestData AddObject(string key, GSData value)
        {
            BaseData[key] = value;
            return this;
        }
    }
}
