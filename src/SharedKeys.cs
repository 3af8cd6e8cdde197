/*
 * Maps the fixed app identifier to localization keys and turns them into localized strings for
 * titles, creature-type words, the welcome text and tutorial lines. Every table is keyed by
 * AppIdentifier and read with the constant Id, so each getter looks up that one entry. The
 * formatted messages pass the results of other getters in as format arguments.
 */
using System.Collections.Generic;
using static Assets.Scripts.MELROREN.AppData;
using IXBERO.Localization;
using MELROREN.Properties;

namespace MELROREN
{
    public static class SharedKeys
    {
        /// <summary>
        /// Every lookup below indexes with this value, so a table without an entry for it throws
        /// KeyNotFoundException when read.
        /// </summary>
        private const AppIdentifier Id = AppIdentifier.CALROFEN;

        /// <summary>
        /// Key for the full title, which GetFullTitle resolves and the welcome message uses as its
        /// third argument.
        /// </summary>
        private static readonly Dictionary<AppIdentifier, string> titleFullKeys = new Dictionary<AppIdentifier, string>
        {
            { AppIdentifier.CALROFEN, "CALROFEN" },
        };

        private static readonly Dictionary<AppIdentifier, string> titleKeys = new Dictionary<AppIdentifier, string>
        {
            { AppIdentifier.CALROFEN, "deck_adventures" },
        };

        private static readonly Dictionary<AppIdentifier, string> creatureTypeSingularKeys =
            new Dictionary<AppIdentifier, string>
            {
                { AppIdentifier.CALROFEN, "animal" },
            };

        private static readonly Dictionary<AppIdentifier, string> creatureTypePluralKeys =
            new Dictionary<AppIdentifier, string>
            {
                { AppIdentifier.CALROFEN, "animals" },
            };

        private static readonly Dictionary<AppIdentifier, string> welcomeMessage = new Dictionary<AppIdentifier, string>
        {
            { AppIdentifier.CALROFEN, "calrofen_welcome" },
        };

        private static readonly Dictionary<AppIdentifier, string> tutorialAbilityRampage =
            new Dictionary<AppIdentifier, string>
            {
                { AppIdentifier.CALROFEN, "tutorial_ability_rampage" },
            };

        private static readonly Dictionary<AppIdentifier, string> tutorialCounterHighAttack =
            new Dictionary<AppIdentifier, string>
            {
                { AppIdentifier.CALROFEN, "tutorial_battle_counter_high_attack_speed" },
            };

        public static Localization.RawString GetCreatureTypeSingular()
        {
            return Localization.Key(creatureTypeSingularKeys[Id]);
        }

        public static Localization.RawString GetCreatureTypePlural()
        {
            return Localization.Key(creatureTypePluralKeys[Id]);
        }

        public static Localization.RawString GetTitle()
        {
            return Localization.Key(titleKeys[Id]);
        }

        public static Localization.RawString GetFullTitle()
        {
            return Localization.Key(titleFullKeys[Id]);
        }

        public static Localization.RawString GetWelcomeMessage()
        {
            // The welcome text gets three arguments in this order: the singular creature word, the
            // plural creature word, then the full title.
            return Localization.Format(Localization.Key(welcomeMessage[Id]), GetCreatureTypeSingular(),
                GetCreatureTypePlural(), GetFullTitle());
        }

        public static Localization.RawString GetTutorialCounterHighAttack(CardProperties properties)
        {
            // The arguments are the card's localized name followed by the singular creature word.
            return Localization.Format(Localization.Key(tutorialCounterHighAttack[Id]),
                CalrofenLocalizations.GetCardName(properties), GetCreatureTypeSingular());
        }

        /// <summary>
        /// Unlike the other getters, this returns the raw key without passing it through
        /// Localization.Key.
        /// </summary>
        public static string GetTutorialAbilityRampageKey()
        {
            return tutorialAbilityRampage[Id];
        }
    }
}
