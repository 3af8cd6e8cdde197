/*
 * Maps each card pack type to its artwork: a small sprite, a large sprite and a texture per pack
 * family. Three getters switch over CardPackType and return the matching field, and they share the
 * same case layout so a type resolves to the same family in each. Free, Tutorial1, Tutorial2 and
 * Custom packs have no art of their own and reuse the free assets; any type not listed falls to
 * default and yields null.
 */
using UnityEngine;
using MELROREN.ExtensionMethods;
using MELROREN.CardPacks;

namespace MELROREN
{
    [CreateAssetMenu(menuName = "ScriptableObjects/CardPackImages")]
    public class CardPackImages : ScriptableObject
    {
        /// <summary>
        /// Each pack family is a block of three assets, small sprite, large sprite and Texture2D,
        /// read by GetSmallSprite, GetLargeSprite and GetTexture respectively.
        /// </summary>
        [SerializeField]
        public Sprite bronzeSmall;
        [SerializeField]
        public Sprite bronzeLarge;
        [SerializeField]
        public Texture2D bronzeTexture;

        [SerializeField]
        public Sprite silverSmall;
        [SerializeField]
        public Sprite silverLarge;
        [SerializeField]
        public Texture2D silverTexture;

        [SerializeField]
        public Sprite goldSmall;
        [SerializeField]
        public Sprite goldLarge;
        [SerializeField]
        public Texture2D goldTexture;

        [SerializeField]
        public Sprite platinumSmall;
        [SerializeField]
        public Sprite platinumLarge;
        [SerializeField]
        public Texture2D platinumTexture;

        [SerializeField]
        public Sprite titaniumSmall;
        [SerializeField]
        public Sprite titaniumLarge;
        [SerializeField]
        public Texture2D titaniumTexture;

        /// <summary>
        /// The free set is shared: the getters also hand it out for Tutorial1, Tutorial2 and Custom
        /// packs.
        /// </summary>
        [SerializeField]
        public Sprite freeSmall;
        [SerializeField]
        public Sprite freeLarge;
        [SerializeField]
        public Texture2D freeTexture;

        [SerializeField]
        public Sprite victorySmall;
        [SerializeField]
        public Sprite victoryLarge;
        [SerializeField]
        public Texture2D victoryTexture;

        [SerializeField]
        public Sprite felineSmall;
        [SerializeField]
        public Sprite felineLarge;
        [SerializeField]
        public Texture2D felineTexture;

        /// <summary>
        /// Cases fall through where several types share art, e.g. Tutorial2 falls through to the
        /// Custom label and returns freeSmall. A new CardPackType needs a case here and in both
        /// sibling getters, or it gets null.
        /// </summary>
        public Sprite GetSmallSprite(CardPackType type)
        {
            switch (type)
            {
                case CardPackType.Bronze:
                    return bronzeSmall;
                case CardPackType.Silver:
                    return silverSmall;
                case CardPackType.Gold:
                    return goldSmall;
                case CardPackType.Platinum:
                    return platinumSmall;                
                case CardPackType.Titanium:
                    return titaniumSmall;
                case CardPackType.Free:
                case CardPackType.Tutorial1:
                case CardPackType.Tutorial2:
                case CardPackType.Custom:
                    return freeSmall;
                case CardPackType.Victories:
                    return victorySmall;
                case CardPackType.Feline:
                    return felineSmall;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same mapping as GetSmallSprite but for the large sprites. Keep the case lists of all
        /// three getters identical so a pack never shows mismatched small and large art.
        /// </summary>
        public Sprite GetLargeSprite(CardPackType type)
        {
            switch (type)
            {
                case CardPackType.Bronze:
                    return bronzeLarge;
                case CardPackType.Silver:
                    return silverLarge;
                case CardPackType.Gold:
                    return goldLarge;
                case CardPackType.Platinum:
                    return platinumLarge;                
                case CardPackType.Titanium:
                    return titaniumLarge;
                case CardPackType.Free:
                case CardPackType.Tutorial1:
                case CardPackType.Tutorial2:
                case CardPackType.Custom:
                    return freeLarge;
                case CardPackType.Victories:
                    return victoryLarge;
                case CardPackType.Feline:
                    return felineLarge;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the pack's Texture2D, e.g. Victories gives victoryTexture and Feline gives
        /// felineTexture.
        /// </summary>
        public Texture2D GetTexture(CardPackType type)
        {
            switch (type)
            {
                case CardPackType.Bronze:
                    return bronzeTexture;
                case CardPackType.Silver:
                    return silverTexture;
                case CardPackType.Gold:
                    return goldTexture;
                case CardPackType.Platinum:
                    return platinumTexture;                
                case CardPackType.Titanium:
                    return titaniumTexture;
                case CardPackType.Free:
                case CardPackType.Tutorial1:
                case CardPackType.Tutorial2:
                case CardPackType.Custom:
                    return freeTexture;
                case CardPackType.Victories:
                    return victoryTexture;
                case CardPackType.Feline:
                    return felineTexture;
                default:
                    return null;
            }
        }
    }
}
