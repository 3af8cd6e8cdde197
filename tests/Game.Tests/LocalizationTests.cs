/*
 * Checks text localization through the English table: keys are looked up, formats are filled with
 * nested arguments and plural keys, missing keys fall back to their own name, and texts kept on
 * Text components are translated again when the current culture changes. Tests that touch the
 * scene call EngineLoop.Reset first. The culture test restores the English culture in a finally
 * block so that later tests keep reading English.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using IXBERO.Localization;
using MELROREN;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.Properties;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Localization = IXBERO.Localization.Localization;

namespace Game.Tests
{
    public class LocalizationTests
    {
        /// <summary>Sets a serialized field, as a scene asset would.</summary>
        private static void SetField(object target, string name, object value)
        {
            // Only a non-public instance field declared on the object's own type is found. A
            // public field, or one declared on a base class, makes GetField return null, and
            // SetValue then throws NullReferenceException.
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        [Fact]
        public void ProgressBarAndTimeLeftFillTheirArgumentsAndPluralsFromTheEnglishTable()
        {
            EngineLoop.Reset();
            Text label = new GameObject("Label").AddComponent<Text>();
            // The bar gets a RectTransform as a UI object would, and its label is wired in through
            // the private field before SetProgress, so the assertion below can read what
            // SetProgress wrote.
            ProgressBar bar = new GameObject("Bar", typeof(RectTransform)).AddComponent<ProgressBar>();
            SetField(bar, "text", label);

            bar.SetProgress(3, 5);

            Assert.Equal("3/5", label.text);

            // As the PvP view shows the time left of a tournament.
            Localization.RawString timeLeft = Localization.Format(Localization.Key("ends_in_days_hours_OR_hours_minutes_OR_minutes_seconds"),
                Localization.Format(Localization.PluralKey("days", 1), Localization.Integer(1)),
                Localization.Format(Localization.PluralKey("hours", 5), Localization.Integer(5)));
            // Each plural key picks its form from its count, 1 giving "day" and 5 giving "hours",
            // and the two filled parts become the arguments of the outer format.
            Assert.Equal("Ends in 1 day 5 hours", timeLeft.Translate());
        }

        [Fact]
        public void EveryTextBuiltFromPartsReadsInWords()
        {
            EngineLoop.Reset();
            RootController.Create();
            var texts = new List<Localization.RawString>();
            // Gathers the name and description of every card, then one text per rarity, pack type,
            // trait and battleground, so that a single assertion covers every text put together
            // from parts.
            foreach (CardProperties card in CardProperties.AllCardProperties)
            {
                texts.Add(CalrofenLocalizations.GetCardName(card));
                texts.Add(CalrofenLocalizations.GetCardDescription(card));
            }
            foreach (CardProperties.CardRarity rarity in Enum.GetValues(typeof(CardProperties.CardRarity)))
            {
                texts.Add(CalrofenLocalizations.GetRarity(rarity));
            }
            foreach (CardPackType type in Enum.GetValues(typeof(CardPackType)))
            {
                texts.Add(CalrofenLocalizations.GetCardPackName(type));
            }
            foreach (CardProperties.Trait trait in Enum.GetValues(typeof(CardProperties.Trait)))
            {
                // Trait.None is left out; every other trait must have an explanation.
                if (trait != CardProperties.Trait.None)
                {
                    texts.Add(CalrofenLocalizations.GetTraitExplanation(trait));
                }
            }
            // Territories are counted from 1 to TerritoryCount inclusive; with a count of 3, the
            // names of territories 1, 2 and 3 are checked.
            for (int territory = 1; territory <= new CampaignProperties().TerritoryCount; territory++)
            {
                texts.Add(CalrofenLocalizations.GetBattlegroundName(territory));
            }

            // A key reads as itself: lower case words joined by '_' or '.', without a space.
            Assert.All(texts, text => Assert.DoesNotMatch("^[a-z0-9_.]+$", text.Translate()));
        }

        [Fact]
        public void MissingKeysReadAsThemselvesAndPluralsFallBackToTheKey()
        {
            Assert.Equal("no_such_key", Localization.Key("no_such_key").Translate());
            // Formatting a missing key with an argument still reads as the bare key, so the
            // argument is dropped rather than appended.
            Assert.Equal("no_such_key", Localization.Format(Localization.Key("no_such_key"), Localization.Integer(7)).Translate());

            Assert.Equal("1 minute", Localization.PluralKey("minutes", 1).Translate());
            // English uses the plural form for a count of zero, so 0 reads "0 minutes" like 2 and
            // not like 1.
            Assert.Equal("0 minutes", Localization.PluralKey("minutes", 0).Translate());
            Assert.Equal("2 minutes", Localization.PluralKey("minutes", 2).Translate());
            // "plus" has no plural forms: its own entry is used, filled with the count.
            Assert.Equal("+2", Localization.PluralKey("plus", 2).Translate());
            // A plural key that has neither forms nor an entry of its own reads as the key itself.
            Assert.Equal("no_such_key", Localization.PluralKey("no_such_key", 1).Translate());
        }

        [Fact]
        public void ACultureChangeTranslatesKeptTextsAgain()
        {
            EngineLoop.Reset();
            // The culture in force at the start is kept so it can be put back both inside the test
            // and in the finally block.
            Localization.Culture english = Localization.CurrentCulture;
            Text shown = new GameObject("Shown").AddComponent<Text>();
            GameObject hiddenObject = new GameObject("Hidden");
            Text hidden = hiddenObject.AddComponent<Text>();
            Text once = new GameObject("Once").AddComponent<Text>();
            try
            {
                // Three ways of keeping a text: the extension on an active Text, the static
                // TextLocalizer call on a GameObject, and a second call with updateLocalization
                // false that replaces the first kept text.
                shown.SetOriginalText(Localization.Key("plus").Format(Localization.Integer(4)));
                TextLocalizer.SetOriginalText(hiddenObject, Localization.Key("arena_n").Format(Localization.Integer(2)));
                once.SetOriginalText(Localization.Key("plus").Format(Localization.Integer(1)));
                once.SetOriginalText(Localization.Key("amount").Format(Localization.Integer(9)), updateLocalization: false);
                // The object is made inactive only after its text is set, so it already shows
                // "Arena 2" before the culture changes.
                hiddenObject.SetActive(false);
                Assert.Equal("+4", shown.text);
                Assert.Equal("Arena 2", hidden.text);
                Assert.Equal("x9", once.text);

                // A culture without a table: every key reads as itself.
                Localization.CurrentCulture = new Localization.Culture("Untranslated", "en-US");

                Assert.Equal("plus", shown.text);
                // The inactive object keeps its old text through the culture change and is
                // translated only when it is made active again, as the next two lines show.
                Assert.Equal("Arena 2", hidden.text);
                // The text set with updateLocalization false stays "x9", even though the earlier
                // "plus" text on the same component had been kept.
                Assert.Equal("x9", once.text);
                hiddenObject.SetActive(true);
                Assert.Equal("arena_n", hidden.text);

                Localization.CurrentCulture = english;

                // Going back to English turns the shown text from "plus" back to "+4", while the
                // other two keep their values.
                Assert.Equal("+4", shown.text);
                Assert.Equal("Arena 2", hidden.text);
                Assert.Equal("x9", once.text);
            }
            finally
            {
                // Restored even when an assertion fails, because the culture is shared by every
                // later test.
                Localization.CurrentCulture = english;
            }
        }
    }
}
