/*
 * Maps a card rarity to a UI colour, normal or additive, read from a CardUiColors asset that both
 * lookups load from Resources through one lazily filled cache. When the asset can't be loaded,
 * both lookups return white instead of failing.
 */
using MELROREN.Properties;
using UnityEngine;

namespace MELROREN
{
    /// <summary>
    /// Rarity colours of the CardUiColors asset "ScriptableObjects/CardRarityUiColors", loaded on
    /// first use.
    /// </summary>
    public static class GlobalUIColors
    {
        private const string CardUiColorsResource = "ScriptableObjects/CardRarityUiColors";

        /// <summary>
        /// Stays null while the load fails, so every later lookup tries Resources.Load again rather
        /// than caching the failure.
        /// </summary>
        private static CardUiColors _cardUiColors;

        public static Color GetRarityColor(CardProperties.CardRarity rarity)
        {
            CardUiColors colors = CardColors;
            if (colors == null)
            {
                return Color.white;
            }
            // Only Rare, Epic and Legendary have their own cases; Common and any other enum value
            // fall through to the common colour.
            switch (rarity)
            {
                case CardProperties.CardRarity.Rare:
                    return colors.rare;
                case CardProperties.CardRarity.Epic:
                    return colors.epic;
                case CardProperties.CardRarity.Legendary:
                    return colors.legendary;
                default:
                    return colors.common;
            }
        }

        /// <summary>
        /// The colour for additive effects such as the rays behind a card.
        /// </summary>
        public static Color GetAdditiveRarityColor(CardProperties.CardRarity rarity)
        {
            CardUiColors colors = CardColors;
            if (colors == null)
            {
                return Color.white;
            }
            // The additive lookup uses the same fallback: any value other than Rare, Epic or
            // Legendary gets commonAdditive.
            switch (rarity)
            {
                case CardProperties.CardRarity.Rare:
                    return colors.rareAdditive;
                case CardProperties.CardRarity.Epic:
                    return colors.epicAdditive;
                case CardProperties.CardRarity.Legendary:
                    return colors.legendaryAdditive;
                default:
                    return colors.commonAdditive;
            }
        }

        /// <summary>
        /// Loaded on first use; while the asset is missing each lookup reports it and reads white.
        /// </summary>
        private static CardUiColors CardColors
        {
            get
            {
                // The asset type is a Unity object, so this null check also counts a destroyed
                // asset as missing and reloads it.
                if (_cardUiColors == null)
                {
                    _cardUiColors = Resources.Load<CardUiColors>(CardUiColorsResource);
                    if (_cardUiColors == null)
                    {
                        Debug.LogErrorFormat("The card UI colours {0} are missing from Resources.", CardUiColorsResource);
                    }
                }
                return _cardUiColors;
            }
        }
    }
}
