using UnityEngine.UI;

namespace IXBERO.Localization {
    /// <summary>
    /// Puts a RawString's translation on a text component.
    /// </summary>
    public static class TextLocalizer
    {
        public static void SetOriginalText(this Text target, Localization.RawString text, bool resetTextContent = true, bool resetScaling = true) {
            target.text = text.Translate();
        }
    }
}
