/*
 * Maps card rarity to the frame and back artwork used to draw cards, with 2D sprites and 3D
 * textures for each of the four rarities, plus a pair of 3D textures for currency cards. Each
 * rarity getter is a switch over the rarity, so a value outside Common, Rare, Epic and Legendary
 * gets null rather than a fallback image. Currency cards have no rarity lookup and are read
 * through their own parameterless getters.
 */
using UnityEngine;
using MELROREN.ExtensionMethods;
using MELROREN.CardPacks;
using MELROREN.Properties;


namespace MELROREN
{
    [CreateAssetMenu(menuName = "ScriptableObjects/CardFrameImages")]
    public class CardFrameImages : ScriptableObject
    {
        /// <summary>
        /// Each rarity block holds four assets: a 3D back texture, a 3D front texture, a 2D front
        /// sprite and a 2D back sprite. The getters below each pick one field from the block
        /// matching the rarity.
        /// </summary>
        [SerializeField]
        public Texture2D commonBackImage3D;
        [SerializeField]
        public Texture2D commonFrontFrame3D;
        [SerializeField]
        public Sprite commonFrontFrame2D;
        [SerializeField]
        public Sprite commonBackFrame2D;

        [SerializeField]
        public Texture2D rareBackImage3D;
        [SerializeField]
        public Texture2D rareFrontFrame3D;
        [SerializeField]
        public Sprite rareFrontFrame2D;
        [SerializeField]
        public Sprite rareBackFrame2D;

        [SerializeField]
        public Texture2D epicBackImage3D;
        [SerializeField]
        public Texture2D epicFrontFrame3D;
        [SerializeField]
        public Sprite epicFrontFrame2D;
        [SerializeField]
        public Sprite epicBackFrame2D;

        [SerializeField]
        public Texture2D legendaryBackImage3D;
        [SerializeField]
        public Texture2D legendaryFrontFrame3D;
        [SerializeField]
        public Sprite legendaryFrontFrame2D;
        [SerializeField]
        public Sprite legendaryBackFrame2D;

        /// <summary>
        /// Currency cards carry only 3D textures here, reached through GetCurrencyFrameImage3D and
        /// GetCurrencyBackImage3D rather than through a rarity.
        /// </summary>
        [SerializeField]
        public Texture2D currencyBackImage3D;
        [SerializeField]
        public Texture2D currencyFrontImage3D;

        /// <summary>
        /// Returns the front frame sprite, e.g. Epic gives epicFrontFrame2D. Any other enum value
        /// falls to default and yields null, so a new rarity needs a case here and in the three
        /// sibling getters.
        /// </summary>
        public Sprite GetFrameImage2D(CardProperties.CardRarity rarity)
        {
            switch (rarity)
            {
                case CardProperties.CardRarity.Common:
                    return commonFrontFrame2D;
                case CardProperties.CardRarity.Rare:
                    return rareFrontFrame2D;
                case CardProperties.CardRarity.Epic:
                    return epicFrontFrame2D;
                case CardProperties.CardRarity.Legendary:
                    return legendaryFrontFrame2D;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same mapping as GetFrameImage2D but for the 3D front textures, returned as the Texture
        /// base type.
        /// </summary>
        public Texture GetFrameImage3D(CardProperties.CardRarity rarity)
        {
            switch (rarity)
            {
                case CardProperties.CardRarity.Common:
                    return commonFrontFrame3D;
                case CardProperties.CardRarity.Rare:
                    return rareFrontFrame3D;
                case CardProperties.CardRarity.Epic:
                    return epicFrontFrame3D;
                case CardProperties.CardRarity.Legendary:
                    return legendaryFrontFrame3D;
                default:
                    return null;
            }
        }

        public Texture GetCurrencyFrameImage3D()
        {
            return currencyFrontImage3D;
        }

        /// <summary>
        /// Back-side counterpart of GetFrameImage2D. The 2D back fields are named BackFrame while
        /// the 3D ones are named BackImage.
        /// </summary>
        public Sprite GetBackImage2D(CardProperties.CardRarity rarity)
        {
            switch (rarity)
            {
                case CardProperties.CardRarity.Common:
                    return commonBackFrame2D;
                case CardProperties.CardRarity.Rare:
                    return rareBackFrame2D;
                case CardProperties.CardRarity.Epic:
                    return epicBackFrame2D;
                case CardProperties.CardRarity.Legendary:
                    return legendaryBackFrame2D;
                default:
                    return null;
            }
        }

        /// <summary>
        /// An unknown rarity yields null here too, so callers should check the result before
        /// applying it.
        /// </summary>
        public Texture GetBackImage3D(CardProperties.CardRarity rarity)
        {
            switch (rarity)
            {
                case CardProperties.CardRarity.Common:
                    return commonBackImage3D;
                case CardProperties.CardRarity.Rare:
                    return rareBackImage3D;
                case CardProperties.CardRarity.Epic:
                    return epicBackImage3D;
                case CardProperties.CardRarity.Legendary:
                    return legendaryBackImage3D;
                default:
                    return null;
            }
        }

        public Texture GetCurrencyBackImage3D()
        {
            return currencyBackImage3D;
        }
    }
}
