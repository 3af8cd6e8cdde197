/*
 * Loads card sprite sheets from Resources and caches each sheet's "Head" and "Full" sprites under
 * the card's sprite identifier. The constructor loads sheets for all known card names, and the
 * getters return cached sprites or log and return null. UnloadAllSprites frees the sprite assets.
 */
using System.Collections.Generic;
using System.Linq;
using MELROREN.ExtensionMethods;
using MELROREN.Properties;
using UnityEngine;

namespace MELROREN.Controller
{
    public class CardSpriteLoadingController : IController
    {
        private readonly Dictionary<string, CardSpriteSet> _cardSprites = new Dictionary<string, CardSpriteSet>();

        private class CardSpriteSet
        {
            public CardSpriteSet(Sprite[] sprites)
            {
                // On a wrong sprite count the set is kept with both sprites null, so later lookups
                // for this card return null without logging.
                if (sprites.Length != 2)
                {
                    Debug.LogErrorFormat("CardSpriteSet sheets should contain 2 sprites, but found {0}", sprites.Length);
                    return;
                }

                // Sprites are picked by their asset names, so the order within the sheet does not
                // matter.
                HeadSprite = sprites.Find(x => x.name == "Head");
                FullSprite = sprites.Find(x => x.name == "Full");

                if (HeadSprite == null)
                {
                    Debug.LogErrorFormat("CardSpriteSet should have a HeadSprite defined with name: {0}", "Head");
                }
                if (FullSprite == null)
                {
                    Debug.LogErrorFormat("CardSpriteSet should have a FullSprite defined with name: {0}", "Full");
                }
            }

            public Sprite FullSprite { get; private set; }
            public Sprite HeadSprite { get; private set; }
        }

        public CardSpriteLoadingController()
        {
            LoadSprites(CardProperties.AllCardNames.ToArray());
        }

        public void Delete() { }

        /// <summary>
        /// Unknown identifiers are logged and return null rather than throwing.
        /// </summary>
        public Sprite GetCardHeadSprite(string spriteIdentifier)
        {
            if (!_cardSprites.ContainsKey(spriteIdentifier))
            {
                Debug.LogErrorFormat("No sprite was found for {0}.", spriteIdentifier);
                return null;
            }
            return _cardSprites[spriteIdentifier].HeadSprite;
        }

        public Sprite GetCardFullSprite(string spriteIdentifier)
        {
            if (!_cardSprites.ContainsKey(spriteIdentifier))
            {
                Debug.LogErrorFormat("No sprite was found for {0}.", spriteIdentifier);
                return null;
            }
            return _cardSprites[spriteIdentifier].FullSprite;
        }

        public void LoadSprites(string[] names)
        {
            foreach (string name in names)
            {
                // The check is made on the card name, while entries are stored under the sprite
                // identifier from the card's properties.
                if (_cardSprites.ContainsKey(name))
                {
                    continue;
                }

                var cardProperties = new CardProperties(name);
                // Sheets are expected under "CardTextures/" followed by the sprite identifier,
                // inside a Resources folder.
                string resource = "CardTextures/" + cardProperties.SpriteIdentifier;

                var sprites = Resources.LoadAll<Sprite>(resource);
                _cardSprites[cardProperties.SpriteIdentifier] = new CardSpriteSet(sprites);
            }
        }

        /// <summary>
        /// Unloads each set's assets but leaves the dictionary entries in place.
        /// </summary>
        public void UnloadAllSprites()
        {
            foreach (string spriteIdentifier in _cardSprites.Keys)
            {
                var spriteSet = _cardSprites[spriteIdentifier];
                Resources.UnloadAsset(spriteSet.HeadSprite);
                Resources.UnloadAsset(spriteSet.FullSprite);
            }
        }
    }
}
