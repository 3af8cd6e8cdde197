/*
 * Shows one randomly chosen gameplay tip in a UI Text when the object starts. The tips are held as
 * functions that return localization raw strings, not as the strings themselves, and the list is
 * built in the constructor. Start picks one entry with PickRandom, calls it and passes the result
 * to TextLocalizer. Twelve entries explain card traits through CalrofenLocalizations, and two are
 * plain localization keys.
 */
using System;
using System.Collections.Generic;
using IXBERO.Core.Utilities;
using IXBERO.Localization;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class TipsAndTricksPresenter : MonoBehaviour
    {
        /// <summary>
        /// Start writes to this label without checking it, so it must be assigned in the inspector.
        /// </summary>
        [SerializeField] private Text text;

        /// <summary>
        /// Each entry is a deferred call, so no localization lookup happens until a tip is picked,
        /// and only the picked entry is ever evaluated. The field is readonly and filled once, so
        /// the set of tips is fixed for the object's lifetime.
        /// </summary>
        private readonly List<Func<Localization.RawString>> tipsLocalizationKeys;

        /// <summary>
        /// Only lambdas are created here and no localization call is made, so building the object
        /// does no text lookup and needs no localization state yet.
        /// </summary>
        public TipsAndTricksPresenter()
        {
            // To add a tip, add one more lambda that returns a RawString. Trait tips go through
            // GetTraitExplanation with the CardProperties.Trait value, and other tips use
            // Localization.Key with their key. The order has no effect on what is shown, because
            // Start picks an entry at random.
            tipsLocalizationKeys = new List<Func<Localization.RawString>> {
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .StrikeBack),
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .Shield),
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .MultipleAttackDirections),
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .Heal),
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .Ambush),
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .FastAttacker),
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .Revive),
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .Rampage),
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .Energize),
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .Drain),
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .Stun),
                                                                              () =>
                                                                              CalrofenLocalizations.GetTraitExplanation(
                                                                                  CardProperties.Trait
                                                                                      .Poison),
                                                                              () =>
                                                                              Localization.Key(
                                                                                  "tutorial_ability_careful"),
                                                                              () =>
                                                                              Localization.Key(
                                                                                  "tutorial_ability_traits_advantage")
                                                                          };
        }

        /// <summary>
        /// Start is public, so other code can call it again to replace the current text with a
        /// freshly picked tip.
        /// </summary>
        public void Start()
        {
            // tip holds the chosen function itself and not yet its text.
            var tip = tipsLocalizationKeys.PickRandom();
            // Only here is the chosen function invoked, producing the raw string that
            // TextLocalizer places into the label.
            TextLocalizer.SetOriginalText(text, tip(), true);
        }
    }
}
