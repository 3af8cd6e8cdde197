using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IXBERO.Localization {
    /// <summary>
    /// Puts a RawString's translation on a text component and keeps the RawString on the text's
    /// GameObject (in a LocalizedText), so the text is translated again when the culture changes.
    /// </summary>
    public static class TextLocalizer
    {
        /// <param name="resetTextContent">Shows the new translation now; when false the RawString
        /// is only kept and shown at the next culture change or re-enable.</param>
        /// <param name="resetScaling">Puts the font size back to the size the text had when it was
        /// first localized.</param>
        /// <param name="updateLocalization">When false the translation is shown once and not kept:
        /// a later culture change leaves the text as it is.</param>
        public static void SetOriginalText(this Text target, Localization.RawString text, bool resetTextContent = true, bool resetScaling = true, bool updateLocalization = true) {
            if(target == null) {
                Debug.LogWarningFormat("No text to show \"{0}\" on.", text);
                return;
            }
            Localizer(target.gameObject).SetOriginal(target, null, text, resetTextContent, resetScaling, updateLocalization);
        }

        public static void SetOriginalText(this TMP_Text target, Localization.RawString text, bool resetTextContent = true, bool resetScaling = true, bool updateLocalization = true) {
            if(target == null) {
                Debug.LogWarningFormat("No text to show \"{0}\" on.", text);
                return;
            }
            Localizer(target.gameObject).SetOriginal(null, target, text, resetTextContent, resetScaling, updateLocalization);
        }

        /// <summary>
        /// Shows the text on the Text, or else the TextMesh Pro text, of the GameObject.
        /// </summary>
        public static void SetOriginalText(this GameObject target, Localization.RawString text, bool resetTextContent = true, bool resetScaling = true, bool updateLocalization = true) {
            if(target == null) {
                Debug.LogWarningFormat("No text to show \"{0}\" on.", text);
                return;
            }
            Text uiText = target.GetComponent<Text>();
            if(uiText != null) {
                SetOriginalText(uiText, text, resetTextContent, resetScaling, updateLocalization);
                return;
            }
            TMP_Text tmpText = target.GetComponent<TMP_Text>();
            if(tmpText != null) {
                SetOriginalText(tmpText, text, resetTextContent, resetScaling, updateLocalization);
                return;
            }
            Debug.LogWarningFormat("{0} has no text component to show \"{1}\" on.", target.name, text);
        }

        private static LocalizedText Localizer(GameObject owner) {
            LocalizedText localizer = owner.GetComponent<LocalizedText>();
            return localizer != null ? localizer : owner.AddComponent<LocalizedText>();
        }
    }

    /// <summary>
    /// The RawString a text on this GameObject shows; it is translated again when the culture
    /// changes, or on enable if it changed while the GameObject was inactive.
    /// </summary>
    public class LocalizedText : MonoBehaviour
    {
        private Text _text;
        private TMP_Text _tmpText;
        private Localization.RawString _original;
        private Localization.Culture _shownCulture;
        private bool _hasDesignFontSize;
        private int _designFontSize;

        internal void SetOriginal(Text text, TMP_Text tmpText, Localization.RawString original, bool resetTextContent, bool resetScaling, bool updateLocalization) {
            _text = text;
            _tmpText = tmpText;
            if(_text != null && !_hasDesignFontSize) {
                _designFontSize = _text.fontSize;
                _hasDesignFontSize = true;
            }
            if(resetScaling && _text != null) {
                _text.fontSize = _designFontSize;
            }

            Localization.RawString shown = original ?? Localization.Literal(string.Empty);
            if(!updateLocalization) {
                _original = null;
                _shownCulture = null;
                Show(shown.Translate());
                return;
            }
            _original = shown;
            _shownCulture = null;
            if(resetTextContent) {
                ShowOriginal();
            }
        }

        private void OnEnable() {
            Localization.CultureChangedEvent += OnCultureChanged;
            if(_original != null && _shownCulture != Localization.CurrentCulture) {
                ShowOriginal();
            }
        }

        private void OnDisable() {
            Localization.CultureChangedEvent -= OnCultureChanged;
        }

        private void OnCultureChanged() {
            // A destroyed localizer that missed OnDisable does not touch its text any more.
            if(this == null || _original == null) {
                return;
            }
            ShowOriginal();
        }

        private void ShowOriginal() {
            _shownCulture = Localization.CurrentCulture;
            Show(_original.Translate());
        }

        private void Show(string translated) {
            if(_text != null) {
                _text.text = translated;
            } else if(_tmpText != null) {
                _tmpText.text = translated;
            }
        }
    }
}
