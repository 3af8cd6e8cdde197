/*
 * Holds colours set by designers as assets. One ScriptableObject gives a base colour and an
 * additive colour for each of four rarity tiers. Another gives a price colour for the normal state
 * and for the insufficient-funds state.
 */
using UnityEngine;

namespace MELROREN
{
    [CreateAssetMenu(menuName = "ScriptableObjects/CardRarityUiColors")]
    public class CardUiColors : ScriptableObject
    {
        [SerializeField]
        public Color common;

        [SerializeField]
        public Color rare;

        [SerializeField]
        public Color epic;

        [SerializeField]
        public Color legendary;

        /// <summary>
        /// Adds an 8-pixel gap in the Inspector between the base colours and the additive ones.
        /// </summary>
        [Space(8)]

        [SerializeField]
        public Color commonAdditive;

        [SerializeField]
        public Color rareAdditive;

        [SerializeField]
        public Color epicAdditive;

        [SerializeField]
        public Color legendaryAdditive;
    }

    [CreateAssetMenu(menuName = "ScriptableObjects/PriceColors")]
    public class PriceColors : ScriptableObject
    {
        [SerializeField]
        public Color normalPriceColor;

        [SerializeField]
        public Color insufficientFundsPriceColor;
    }
}
