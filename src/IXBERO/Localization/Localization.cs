using System.Collections.Generic;
using System.Globalization;
using MELROREN.Properties;
using UnityEngine;

namespace IXBERO.Localization {
    /// <summary>
    /// Text by key. A RawString is translated when it is shown, in the table of the current
    /// culture; a key with no table entry reads as the key itself.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// Text that is not translated yet: translating it again after a culture change gives the
        /// text in the new culture.
        /// </summary>
        public class RawString
        {
            private readonly System.Func<string> _translate;

            public RawString(System.Func<string> translate) {
                _translate = translate;
            }

            public string Translate() {
                return _translate();
            }

            public RawString Format(params RawString[] args) {
                return Localization.Format(this, args);
            }

            public override string ToString() {
                return Translate();
            }
        }

        /// <summary>
        /// A language: its table, read from Resources/Localization/&lt;Name&gt; as key=value lines
        /// when first needed, and the number and date format it uses.
        /// </summary>
        public class Culture
        {
            private const string TablesFolder = "Localization/";

            private readonly string _formatName;
            private CultureInfo _formatInfo;
            private Dictionary<string, string> _table;

            public Culture(string name, string formatName) {
                Name = name;
                _formatName = formatName;
            }

            public string Name { get; private set; }

            internal CultureInfo FormatInfo {
                get {
                    if(_formatInfo == null) {
                        try {
                            _formatInfo = CultureInfo.GetCultureInfo(_formatName);
                        } catch(CultureNotFoundException) {
                            Debug.LogWarningFormat("Culture {0} has no format {1}; numbers and dates use the invariant format.", Name, _formatName);
                            _formatInfo = CultureInfo.InvariantCulture;
                        }
                    }
                    return _formatInfo;
                }
            }

            internal bool TryGetText(string key, out string text) {
                if(_table == null) {
                    _table = LoadTable();
                }
                return _table.TryGetValue(key, out text);
            }

            private Dictionary<string, string> LoadTable() {
                TextAsset asset = Resources.Load<TextAsset>(TablesFolder + Name);
                if(asset == null) {
                    Debug.LogWarningFormat("No localization table for culture {0}: its keys read as themselves.", Name);
                    return new Dictionary<string, string>();
                }
                return Parser.ParsePropertyFileFormat(asset.text);
            }
        }

        private static readonly Culture English = new Culture("English", "en-US");

        private static Culture _currentCulture = English;

        /// <summary>
        /// Raised after CurrentCulture changed to another culture, so shown texts are translated
        /// again.
        /// </summary>
        internal static event System.Action CultureChangedEvent;

        /// <summary>
        /// English unless set; null sets English.
        /// </summary>
        public static Culture CurrentCulture {
            get {
                return _currentCulture;
            }
            set {
                Culture culture = value ?? English;
                bool changed = culture.Name != _currentCulture.Name;
                _currentCulture = culture;
                if(changed && CultureChangedEvent != null) {
                    // One failing listener must not keep the others in the old culture.
                    foreach(System.Action listener in CultureChangedEvent.GetInvocationList()) {
                        try {
                            listener();
                        } catch(System.Exception e) {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }

        public static RawString Key(string key) {
            return new RawString(() => {
                string text;
                return CurrentCulture.TryGetText(key, out text) ? text : key;
            });
        }

        /// <summary>
        /// Reads "&lt;key&gt;.one" for 1 and "&lt;key&gt;.other" for any other count (the English
        /// rule), else "&lt;key&gt;", else the key itself; {0} is filled with the count.
        /// </summary>
        public static RawString PluralKey(string key, long count) {
            string pluralKey = key + (count == 1 ? ".one" : ".other");
            return new RawString(() => {
                string text;
                if(!CurrentCulture.TryGetText(pluralKey, out text) && !CurrentCulture.TryGetText(key, out text)) {
                    text = key;
                }
                return FillIn(text, new[] { Integer(count) });
            });
        }

        /// <summary>
        /// Text shown as it is, in every culture.
        /// </summary>
        public static RawString Literal(string text) {
            return new RawString(() => text ?? string.Empty);
        }

        public static RawString Integer(long value) {
            return new RawString(() => value.ToString(CurrentCulture.FormatInfo));
        }

        /// <summary>
        /// Always shows the given number of decimals, e.g. 80 with 1 reads "80.0" in English.
        /// </summary>
        public static RawString Float(float value, int decimals) {
            string format = "F" + Mathf.Max(0, decimals).ToString(CultureInfo.InvariantCulture);
            return new RawString(() => value.ToString(format, CurrentCulture.FormatInfo));
        }

        /// <summary>
        /// A duration as a clock: "h:mm:ss" from one hour on (hours may pass 24), else "m:ss". A
        /// negative duration reads as zero.
        /// </summary>
        public static RawString TimeSpan(System.TimeSpan value) {
            return new RawString(() => {
                System.TimeSpan duration = value < System.TimeSpan.Zero ? System.TimeSpan.Zero : value;
                int hours = (int)duration.TotalHours;
                if(hours > 0) {
                    return string.Format(CurrentCulture.FormatInfo, "{0}:{1:00}:{2:00}", hours, duration.Minutes, duration.Seconds);
                }
                return string.Format(CurrentCulture.FormatInfo, "{0}:{1:00}", duration.Minutes, duration.Seconds);
            });
        }

        /// <summary>
        /// Date and time without seconds, in the culture's short form.
        /// </summary>
        public static RawString ShortDateTime(System.DateTime value) {
            return new RawString(() => value.ToString("g", CurrentCulture.FormatInfo));
        }

        /// <summary>
        /// Fills "{0}", "{1}", … of the translated format with the translated arguments.
        /// </summary>
        public static RawString Format(RawString format, params RawString[] args) {
            return new RawString(() => FillIn(format.Translate(), args));
        }

        /// <summary>
        /// Like Format(RawString, …) with a format that is not translated, such as "{0}: {1}".
        /// </summary>
        public static RawString Format(string format, params RawString[] args) {
            return Format(Literal(format), args);
        }

        /// <summary>
        /// Rich-text colour, as "&lt;color=#RRGGBBAA&gt;…&lt;/color&gt;".
        /// </summary>
        public static RawString Colored(Color color, RawString text) {
            string open = string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>", ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a));
            return new RawString(() => open + text.Translate() + "</color>");
        }

        public static RawString Underlined(RawString text) {
            return new RawString(() => "<u>" + text.Translate() + "</u>");
        }

        /// <summary>
        /// Wraps the text in a rich-text tag: "link=forum" gives "&lt;link=forum&gt;…&lt;/link&gt;".
        /// </summary>
        public static RawString Tagged(string tag, RawString text) {
            int nameEnd = tag.IndexOfAny(new[] { '=', ' ' });
            string close = "</" + (nameEnd < 0 ? tag : tag.Substring(0, nameEnd)) + ">";
            return new RawString(() => "<" + tag + ">" + text.Translate() + close);
        }

        public static RawString ToLower(RawString text) {
            return new RawString(() => text.Translate().ToLower(CurrentCulture.FormatInfo));
        }

        public static RawString FirstCharToUpper(RawString text) {
            return new RawString(() => {
                string translated = text.Translate();
                if(translated.Length == 0) {
                    return translated;
                }
                return char.ToUpper(translated[0], CurrentCulture.FormatInfo) + translated.Substring(1);
            });
        }

        /// <summary>
        /// A text whose placeholders do not match its arguments is shown unfilled rather than
        /// failing where it is shown.
        /// </summary>
        private static string FillIn(string format, RawString[] args) {
            args = args ?? new RawString[0];
            object[] translated = new object[args.Length];
            for(int i = 0; i < args.Length; ++i) {
                translated[i] = args[i] == null ? string.Empty : args[i].Translate();
            }
            try {
                return string.Format(CurrentCulture.FormatInfo, format, translated);
            } catch(System.FormatException) {
                Debug.LogWarningFormat("Can't fill {0} argument(s) into \"{1}\".", args.Length, format);
                return format;
            }
        }

        private static int ToByte(float channel) {
            return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
        }
    }

    public static class LocalizationExtensions
    {
        public static Localization.RawString Key(this string key) {
            return Localization.Key(key);
        }

        public static Localization.RawString Literal(this string text) {
            return Localization.Literal(text);
        }

        public static Localization.RawString Integer(this int value) {
            return Localization.Integer(value);
        }

        public static Localization.RawString Integer(this long value) {
            return Localization.Integer(value);
        }

        public static Localization.RawString Colored(this Color color, Localization.RawString text) {
            return Localization.Colored(color, text);
        }
    }
}
