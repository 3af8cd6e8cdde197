using System.Globalization;

namespace IXBERO.Localization {
    /// <summary>
    /// Text by key. A RawString is translated when it is shown; a key with no table entry reads as
    /// the key itself, with its arguments filled in.
    /// </summary>
    public static class Localization
    {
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

        public static RawString Key(string key) {
            return new RawString(() => key);
        }

        public static RawString Integer(long value) {
            return new RawString(() => value.ToString(CultureInfo.InvariantCulture));
        }

        public static RawString Format(RawString format, params RawString[] args) {
            return new RawString(() => {
                object[] translated = new object[args.Length];
                for(int i = 0; i < args.Length; ++i) {
                    translated[i] = args[i].Translate();
                }
                return string.Format(format.Translate(), translated);
            });
        }
    }

    public static class LocalizationExtensions
    {
        public static Localization.RawString Key(this string key) {
            return Localization.Key(key);
        }

        public static Localization.RawString Integer(this int value) {
            return Localization.Integer(value);
        }
    }
}
