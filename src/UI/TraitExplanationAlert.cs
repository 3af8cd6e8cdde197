using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    /// <summary>
    /// Explains a card trait or a card stat in words; opened by tapping its icon.
    /// </summary>
    public class TraitExplanationAlert : Alert
    {
        [SerializeField]
        private Text explanationText = null;

        public void ShowExplanation(CardProperties.Trait trait)
        {
            ShowExplanation(CalrofenLocalizations.GetTraitExplanation(trait));
        }

        public void ShowExplanation(Localization.RawString explanation)
        {
            TextLocalizer.SetOriginalText(explanationText, explanation);
        }
    }
}
