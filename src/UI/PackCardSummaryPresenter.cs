/*
 * Fills one summary tile for a pack effect. A card shows its head sprite, rarity frame, progress
 * bar and amount, while coins and diamonds show their icon in a Common frame with the progress bar
 * off. SetData also records the rarity in Rarity, which PackSummaryPresenter reads to order the
 * tiles.
 */
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.Properties;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IXBERO.Localization;

namespace MELROREN.UI
{
    public class PackCardSummaryPresenter : MonoBehaviour
    {
        [SerializeField]
        private CardFrameImages cardRarityImages;
        [SerializeField]
        private Image frontFrame;
        [SerializeField]
        private CardProgressBar progressBar;
        [SerializeField]
        private Image frontImage;
        [SerializeField]
        private Sprite diamondsTexture;
        [SerializeField]
        private Sprite coinsTexture;
        [SerializeField]
        private TextMeshProUGUI amountText;

        public void SetData(ICardPackEffect effect)
        {
            switch (effect.Type)
            {
                case EffectTypes.Card:
                    CardEffect cardEffect = (CardEffect) effect;
                    Model.PlayerCard card = RootController.Instance.Player.GetCardByName(cardEffect.Name);
                    frontImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.Properties.SpriteIdentifier);
                    frontFrame.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);

                    progressBar.SetCard(card);
                    // The amount text is the localized 'plus' pattern formatted with the localized
                    // integer Amount, and every branch uses the same pattern.
                    TextLocalizer.SetOriginalText(amountText, IXBERO.Localization.Localization.Format(IXBERO.Localization.Localization.Key("plus"), IXBERO.Localization.Localization.Integer(effect.Amount)), true, true);
                    Rarity = card.Rarity;
                    break;
                case EffectTypes.Coins:
                    // A currency has no card progress, so the bar's card is set to null and the
                    // bar is turned off.
                    progressBar.SetCard(null);
                    frontImage.sprite = coinsTexture;
                    frontFrame.sprite = cardRarityImages.GetFrameImage2D(CardProperties.CardRarity.Common);
                    progressBar.SetProgressBar(false);
                    TextLocalizer.SetOriginalText(amountText, IXBERO.Localization.Localization.Format(IXBERO.Localization.Localization.Key("plus"), IXBERO.Localization.Localization.Integer(effect.Amount)), true, true);
                    // Currencies report Common, so the summary sorts them as Common cards.
                    Rarity = CardProperties.CardRarity.Common;
                    break;
                case EffectTypes.Diamonds:
                    progressBar.SetCard(null);
                    frontImage.sprite = diamondsTexture;
                    frontFrame.sprite = cardRarityImages.GetFrameImage2D(CardProperties.CardRarity.Common);
                    progressBar.SetProgressBar(false);
                    TextLocalizer.SetOriginalText(amountText, IXBERO.Localization.Localization.Format(IXBERO.Localization.Localization.Key("plus"), IXBERO.Localization.Localization.Integer(effect.Amount)), true, true);
                    Rarity = CardProperties.CardRarity.Common;
                    break;
                default:
                    // An unknown type only logs. Rarity keeps its previous value, which is the
                    // enum default on a fresh tile.
                    Debug.LogErrorFormat("ArgumentOutOfRange: {0}", effect);
                    break;
            }
        }

        /// <summary>
        /// Set only by SetData and read by PackSummaryPresenter when it sorts the tiles.
        /// </summary>
        public CardProperties.CardRarity Rarity { get; private set; }
    }
}
