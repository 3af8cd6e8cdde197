using System.Text;
using IXBERO.Localization;
using MELROREN.CardPacks;
using MELROREN.Model;
using MELROREN.Properties;

namespace MELROREN
{
    /// <summary>
    /// Localization keys of the game's own content: cards, rarities, battlegrounds, traits, card
    /// packs and where a card was found.
    /// </summary>
    public static class CalrofenLocalizations
    {
        /// <summary>
        /// "&lt;localization base key&gt;.name"; cards that share a base key share their texts.
        /// </summary>
        public static Localization.RawString GetCardName(CardProperties properties)
        {
            return Localization.Key(properties.LocalizationBaseKey + ".name");
        }

        public static Localization.RawString GetCardDescription(CardProperties properties)
        {
            return Localization.Key(properties.LocalizationBaseKey + ".description");
        }

        /// <summary>
        /// "card_rarity.common", "card_rarity.rare", …
        /// </summary>
        public static Localization.RawString GetRarity(CardProperties.CardRarity rarity)
        {
            return Localization.Key("card_rarity." + ToKeyPart(rarity.ToString()));
        }

        /// <summary>
        /// The battleground of a territory, counted from 1: "battleground_1", "battleground_2", …
        /// </summary>
        public static Localization.RawString GetBattlegroundName(int oneBasedNumber)
        {
            return Localization.Key("battleground_" + oneBasedNumber);
        }

        /// <summary>
        /// "tutorial_ability_&lt;trait&gt;", e.g. "tutorial_ability_strike_back"; Rampage's key is
        /// chosen per app.
        /// </summary>
        public static Localization.RawString GetTraitExplanation(CardProperties.Trait trait)
        {
            if (trait == CardProperties.Trait.Rampage)
            {
                return Localization.Key(SharedKeys.GetTutorialAbilityRampageKey());
            }
            return Localization.Key("tutorial_ability_" + ToKeyPart(trait.ToString()));
        }

        /// <summary>
        /// "cardpack.bronze", "cardpack.free", "cardpack.tutorial1", …
        /// </summary>
        public static Localization.RawString GetCardPackName(CardPackType type)
        {
            return Localization.Key("cardpack." + ToKeyPart(type.ToString()));
        }

        /// <summary>
        /// Returns the key only, e.g. "card_found_in.free_card_pack"; a source without a name of
        /// its own reads as "card_found_in.unknown".
        /// </summary>
        public static string GetCardUnlockSourceKey(CardFoundSource source)
        {
            switch (source)
            {
                case CardFoundSource.Campaign:
                case CardFoundSource.FreeCardPack:
                case CardFoundSource.Shop:
                case CardFoundSource.Tournament:
                    return "card_found_in." + ToKeyPart(source.ToString());
                default:
                    return "card_found_in.unknown";
            }
        }

        /// <summary>
        /// "StrikeBack" becomes "strike_back", the word style of the keys.
        /// </summary>
        private static string ToKeyPart(string name)
        {
            StringBuilder part = new StringBuilder(name.Length + 4);
            for (int i = 0; i < name.Length; ++i)
            {
                if (char.IsUpper(name[i]) && i > 0)
                {
                    part.Append('_');
                }
                part.Append(char.ToLowerInvariant(name[i]));
            }
            return part.ToString();
        }
    }
}
